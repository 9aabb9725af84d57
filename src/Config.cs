namespace JX3NetAssist
{
    public static class Config
    {
        // the delay that a probe without answer records
        public const int BrokenRTT = -1;

        // the cap shown for any delay
        public const int MaxRTT = 1000;
    }
}
