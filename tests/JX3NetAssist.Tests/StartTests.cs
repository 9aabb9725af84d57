/*
 * Opens the built program assembly and checks that it embeds the three libraries as
 * JX3NetAssist.DLLs.<name>.dll and that each one loads under its own name. It also checks that the
 * WPF resource file JX3NetAssist.g.resources holds both start button images and the compiled main
 * window.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace JX3NetAssist.Tests
{
    public class StartTests
    {
        // App.Main loads the libraries from these resources, and MainWindow the button images.
        [Fact]
        public void TheProgramHoldsItsLibrariesAndImages()
        {
            Assembly program = typeof(TaskManager).Assembly;
            foreach (string name in new[] { "DynamicDataDisplay", "Newtonsoft.Json", "Hardcodet.Wpf.TaskbarNotification" })
            {
                // GetManifestResourceStream gives null for a missing name, so a missing DLL fails
                // with NullReferenceException at stream.Length rather than at an assert.
                using (var stream = program.GetManifestResourceStream("JX3NetAssist.DLLs." + name + ".dll"))
                {
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    // Loading from the byte array happens in memory, and the check compares only
                    // the simple name, not the version.
                    Assert.Equal(name, Assembly.Load(data).GetName().Name);
                }
            }
            using (var reader = new ResourceReader(program.GetManifestResourceStream("JX3NetAssist.g.resources")))
            {
                // WPF stores these keys in lower case, which is why the name is mainwindow.baml.
                var names = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();
                Assert.Contains("images/start1.png", names);
                Assert.Contains("images/start2.png", names);
                Assert.Contains("mainwindow.baml", names);
            }
        }
    }
}
