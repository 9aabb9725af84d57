/*
 * Keeps the running statistics for one traceroute hop and turns them into loss, average lag and a
 * grade. Each probe result passed to Save feeds three RoundRobin windows: replies over the last
 * 120 probes, replies over the last 10, and round-trip times of the last 120 answered probes.
 * RoundRobin is a fixed-size ring buffer that reports its contents oldest first. MonResult carries
 * five group grades and the milliseconds the measurement covered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Hardcodet.Wpf.TaskbarNotification;
using System.Media;

namespace JX3NetAssist
{
    public class MonResult
    {
        public long span;
        public Grade[] nets = new Grade[5];

        public MonResult(long span) {
            this.nets[0] = Grade.NULL;
            this.nets[1] = Grade.NULL;
            this.nets[2] = Grade.NULL;
            this.nets[3] = Grade.NULL;
            this.nets[4] = Grade.NULL;
            this.span = span;
        }
    }

    public class NodeStat
    {
        public int index;
        public int xmit = 0;
        public long total = 0;
        public long _last = 0;

        public NetType nettype
        {
            get
            {
                // A hop with no name yet, or only timeouts, has no network type.
                if (this.name == "*" || this.name == "")
                {
                    return NetType.NULL;
                }
                if (IsPrivate(this.name))
                {
                    return NetType.PRIVATE;
                }
                return NetType.PUBLIC;
            }
        }

        private bool IsPrivate(string ipAddress)
        {
            // Expects dotted IPv4 text; 10.x, 192.168.x and 172.16.x to 172.31.x count as private.
            var parts = ipAddress.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => int.Parse(s)).ToArray();

            if (parts[0] == 10 || (parts[0] == 192 && parts[1] == 168)
                  || (parts[0] == 172 && parts[1] >= 16 && parts[1] <= 31))
                return true;

            return false;
        }

        private RoundRobin returnedRRD;
        public int lost
        {
            // returnedRRD holds 1 or 0 per probe, so avgPercent is the reply rate; e.g. 3 replies
            // in 4 probes give 0.75 and lost 25. With no probes the rate is 0 and lost is 100.
            get { return (int)(100 * (1 - this.returnedRRD.avgPercent)); }
        }

        private RoundRobin recentReturnedRRD;
        public int recentLost
        {
            // Same as lost over only the 10 most recent probes.
            get { return (int)(100 * (1 - this.recentReturnedRRD.avgPercent)); }
        }

        public long last
        {
            get {
                // The broken-probe marker reads as the cap, so lost probes show the worst value.
                if (this._last == Config.BrokenRTT) {
                    return Config.MaxRTT;
                }
                return Math.Min(Config.MaxRTT, _last);
            }
            set { this._last = Math.Min(Config.MaxRTT, value); }
        }

        private RoundRobin rttRRD;
        public long lag
        {
            get
            {
                // Mean of the answered round-trip times only, since Save skips lost probes here;
                // truncated to int and capped at MaxRTT.
                return Math.Min(Config.MaxRTT, (int)this.rttRRD.avgPercent);
            }
        }

        public Grade grade
        {
            get
            {
                // Order matters: no probes yet gives NULL, no reply in the last 120 probes gives
                // BROKEN, before loss and lag are weighed. E.g. lost 2 with lag 40 fails the first
                // test and passes the second, so GOOD.
                if (this.xmit == 0)
                {
                    return Grade.NULL;
                }

                if (this.returnedRRD.sum == 0)
                {
                    return Grade.BROKEN;
                }
                
                if (this.lost < 1 && this.lag < 50)
                {
                    return Grade.EXCELLENT;
                }
                
                if (this.lost < 5 && this.lag < 100)
                {
                    return Grade.GOOD;
                }

                return Grade.BAD;
            }
        }

        public string ip = "";
        public string name = "";

        public NodeStat(int index)
        {
            this.index = index;
            this.returnedRRD = new RoundRobin(120);
            this.recentReturnedRRD = new RoundRobin(10);
            this.rttRRD = new RoundRobin(120);
        }

        public void Save(string ip, int returned, long rtt, string name)
        {
            // An empty ip keeps the address from earlier probes.
            if (ip != "")
            {
                this.ip = ip;
            }
            this.xmit = this.xmit + 1;

            if (returned > 0)
            {
                // total sums only answered round-trip times.
                this.total = this.total + rtt;
            }

            this.last = rtt;

            // Once a real name is stored it is kept, even if later replies come from another
            // address, until Clear empties it.
            if (this.name == "" || this.name == "*")
            {
                if (name != "")
                {
                    this.name = name;
                }
            }
            this.returnedRRD.AddTick(returned);
            this.recentReturnedRRD.AddTick(returned);

            if (returned > 0)
            {
                this.rttRRD.AddTick((int)rtt);
            }
        }

        /// <summary>
        /// Unlike ResetStat, this also forgets the hop address and name; neither method resets
        /// recentReturnedRRD.
        /// </summary>
        public void Clear()
        {
            this.ip = "";
            this.xmit = 0;
            this.total = 0;
            this.name = "";
            this.returnedRRD.Reset();
            this.rttRRD.Reset();
        }

        public void ResetStat()
        {
            this.xmit = 0;
            this.total = 0;
            this.returnedRRD.Reset();
            this.rttRRD.Reset();
        }

        public string GetStatLine(string targetIP)
        {

            string displayName = this.name;
            if (!string.IsNullOrEmpty(targetIP))
            {
                displayName = targetIP;
            }

            // Columns are tab-separated: name (or the given target address), probes sent, loss
            // percent, lag.
            return string.Format("{0}\t{1}\t{2}\t{3}", displayName, this.xmit, lost, lag);
        }

        public override string ToString()
        {
            return this.GetStatLine(null);
        }

        public List<int> GetLags()
        {
            return rttRRD.GetTicks();
        }

    }

    public class RoundRobin
    {
        public int[] ticks;
        public int count;
        /// <summary>
        /// Slot written by the next AddTick; count grows to the capacity and then stays there.
        /// </summary>
        public int index;

        public float avgPercent
        {
            get {
                if (count == 0)
                {
                    return 0;
                }
                else
                {
                    // Mean of the stored values, which is a rate only when they are 1 or 0.
                    return (float)GetTicks().Sum() / count;
                }
            }
        }

        public int sum
        {
            get
            {
                // Adds every slot; unfilled slots are zero, so this matches the sum of the stored
                // values.
                return this.ticks.Sum();
            }
        }

        public RoundRobin(int cap)
        {
            this.ticks = new int[cap];
            for (int i = 0; i < cap; i++)
            {
                this.ticks[i] = 0;
            }
        }

        public void Reset()
        {
            for (int i = 0; i < this.ticks.Length; i++)
            {
                this.ticks[i] = 0;
            }
            this.count = 0;
            this.index = 0;
        }

        public void AddTick(int tick)
        {
            this.ticks[index] = tick;
            this.index = this.index + 1;
            if (this.index == this.ticks.Length)
            {
                this.index = 0;
            }
            if (this.count < this.ticks.Length)
            {
                this.count = this.count + 1;
            }
        }


        public List<int> GetTicks()

        {
            List<int> list = new List<int>();
            for (int i = 0; i < this.count; i++)
            {
                // The oldest value sits count slots behind index, wrapped. E.g. capacity 4 after 6
                // adds: index 2, count 4, start 2, so j runs 2, 3, 0, 1, oldest to newest.
                int start = this.index - this.count;
                if (start < 0)
                {
                    start = this.ticks.Length + start;
                }
                int j = start + i;
                if (j >= this.ticks.Length)
                {
                    j = j - this.ticks.Length;
                }
                if (j >= 0 && j < this.ticks.Length)
                {
                    int tick = this.ticks[j];
                    list.Add(tick);
                }
            }
            return list;
        }
    }
}
