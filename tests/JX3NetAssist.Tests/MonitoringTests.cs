/*
 * Checks the tracing classes through their public members: grades from loss and delay, the
 * five-part grouping in GetMonResult, the tick ring, account-name checks, and two live traces of
 * the loopback address that sleep for seconds while worker threads run.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace JX3NetAssist.Tests
{
    public class MonitoringTests
    {
        /// <summary>
        /// Each Save call is one probe: answered probes carry ip and rtt, and lost probes carry "*"
        /// and Config.BrokenRTT. For example, 98 answered and 2 lost make 100 probes, 2 of them
        /// lost.
        /// </summary>
        private static NodeStat Probe(NodeStat node, string ip, int answered, int lost, long rtt)
        {
            for (int i = 0; i < answered; i++)
            {
                node.Save(ip, 1, rtt, ip);
            }
            for (int i = 0; i < lost; i++)
            {
                node.Save("*", 0, Config.BrokenRTT, "*");
            }
            return node;
        }

        // startbtn_MouseDown's tracing, then what OnPlotterTimer and UploadAndUpdateGraph read.
        [Fact]
        public void TracingTheLoopbackGradesItExcellent()
        {
            TaskManager manager = new TaskManager();
            manager.StartTrace(new List<string> { "127.0.0.1" });
            try
            {
                // The test traces for real for 3.5 seconds, and the sent count is only required to
                // fall between 2 and 5, which allows for timing jitter.
                Thread.Sleep(3500);
                MonResult result = manager.GetMonResult();
                Assert.Equal(Grade.EXCELLENT, result.nets[0]);
                Assert.Equal(Grade.EXCELLENT, result.nets[4]);
                // The first task's first stats line is split on tabs into address, sent, loss and
                // delay, the same layout the server's Suggest parses.
                string[] target = manager.GetMonStats()[0][0].Split('\t');
                Assert.Equal("127.0.0.1", target[0]);
                Assert.InRange(int.Parse(target[1]), 2, 5);
                // The loopback delay must be measured, and under the cap, so it must fall between
                // 0 and 999 ms.
                Assert.InRange(manager.tasks[0].GetTaskLastRTT(), 0, Config.MaxRTT - 1);
                Assert.NotEmpty(manager.GetMonLags());
            }
            finally
            {
                manager.StopTrace();
            }
        }

        // Start right after Abort, while the old workers still sleep: they stop, and each run
        // finishes once.
        [Fact]
        public void StartAfterAbortRunsOnlyTheNewWorkers()
        {
            TraceTask task = new TraceTask("127.0.0.1");
            int finished = 0;
            task.TaskFinished += (sender, e) => Interlocked.Increment(ref finished);
            task.Start();
            Thread.Sleep(300);
            task.Abort();
            task.Start();
            Thread.Sleep(300);
            task.Abort();
            // The 2.5 second sleep gives the aborted workers of both runs time to finish. A count
            // of exactly 2 means no run raised TaskFinished twice.
            Thread.Sleep(2500);
            Assert.Equal(2, finished);
        }

        [Fact]
        public void GradesFollowLossAndDelay()
        {
            NodeStat node = new NodeStat(1);
            Assert.Equal(Grade.NULL, node.grade);
            Assert.Equal(NetType.NULL, node.nettype);

            // Three lost probes and none answered give BROKEN, and last shows the capped
            // Config.MaxRTT, not BrokenRTT.
            Probe(node, "", 0, 3, 0);
            Assert.Equal(Grade.BROKEN, node.grade);
            Assert.Equal(Config.MaxRTT, node.last);

            node = Probe(new NodeStat(1), "192.168.1.1", 100, 0, 20);
            Assert.Equal(Grade.EXCELLENT, node.grade);
            Assert.Equal(NetType.PRIVATE, node.nettype);
            node = Probe(new NodeStat(1), "203.0.113.7", 98, 2, 60);
            Assert.Equal(Grade.GOOD, node.grade);
            Assert.Equal(NetType.PUBLIC, node.nettype);
            node = Probe(new NodeStat(1), "172.20.0.1", 90, 10, 20);
            Assert.Equal(Grade.BAD, node.grade);
            Assert.Equal(NetType.PRIVATE, node.nettype);
            Assert.Equal(Grade.BAD, Probe(new NodeStat(1), "203.0.113.7", 100, 0, 150).grade);
        }

        // The diagram: 0 this machine, 1 private hops, 2 public hops, 3 the exit, 4 the target.
        [Fact]
        public void GetMonResultGroupsTheHops()
        {
            TaskManager manager = new TaskManager();
            TraceTask task = new TraceTask("203.0.113.9");
            manager.tasks.Add(task);
            // Both nodes[0] and nodes[6] get the target's own address, and the all-lost nodes[5]
            // sits just before the last of them.
            Probe(task.nodes[0], "203.0.113.9", 90, 10, 80);
            Probe(task.nodes[1], "192.168.1.1", 100, 0, 2);
            Probe(task.nodes[2], "10.0.0.1", 90, 10, 5);
            Probe(task.nodes[3], "198.51.100.1", 100, 0, 60);
            Probe(task.nodes[4], "198.51.100.2", 90, 10, 70);
            Probe(task.nodes[5], "", 0, 5, 0);
            Probe(task.nodes[6], "203.0.113.9", 90, 10, 80);

            MonResult result = manager.GetMonResult();
            Assert.Equal(new[] { Grade.EXCELLENT, Grade.EXCELLENT, Grade.GOOD, Grade.BAD, Grade.BAD }, result.nets);

            // A TaskManager with no tasks grades all five parts NULL.
            Assert.Equal(new[] { Grade.NULL, Grade.NULL, Grade.NULL, Grade.NULL, Grade.NULL }, new TaskManager().GetMonResult().nets);
        }

        [Fact]
        public void RoundRobinKeepsTheNewestInOrder()
        {
            // With capacity 4 and ticks 1 to 6, the two oldest ticks drop out. GetTicks lists 3,
            // 4, 5 and 6 oldest first, and avgPercent is their mean: 18 / 4 = 4.5.
            RoundRobin ring = new RoundRobin(4);
            for (int tick = 1; tick <= 6; tick++)
            {
                ring.AddTick(tick);
            }
            Assert.Equal(new List<int> { 3, 4, 5, 6 }, ring.GetTicks());
            Assert.Equal(4.5f, ring.avgPercent);
        }

        [Fact]
        public void AccountNamesAreChecked()
        {
            Assert.True(Validator.IsValidAccountName("alice_01"));
            Assert.True(Validator.IsValidAccountName("+86-13800138000"));
            Assert.True(Validator.IsValidAccountName("player.one@example.com"));
            Assert.False(Validator.IsValidAccountName("abc"));
        }
    }
}
