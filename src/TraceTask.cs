/*
 * Traces the route to one address with 41 worker threads that probe in parallel, each about once
 * per second. Worker 0 pings the target itself with a large TTL, and worker i sends TTL i+1, so an
 * expiring reply names the router at that distance. Every result goes through SaveNodeStat into
 * the NodeStat for that index under a lock shared by all tasks, and the reading methods take the
 * same lock. Workers stop when Abort clears the tracing flag or when their hop lies more than two
 * past the first one that answered from the target; the last to exit raises TaskFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;

namespace JX3NetAssist
{
    class TaskFinishedEventArgs : EventArgs
    {
    }

    public class TraceTask
    {
        public bool brief = false;
        private bool tracing = false;
        /// <summary>
        /// Static, so saves and reads of every TraceTask instance are serialized against each
        /// other.
        /// </summary>
        private static readonly object locker = new object();
        private static readonly object workerCountlocker = new object();
        public event EventHandler TaskFinished;

        /// <summary>
        /// Index 0 is the target, 1 to 40 are hops.
        /// </summary>
        private static readonly int nodeCount = 41;

        public Grade grade
        {
            get
            {
                return this.nodes[0].grade;
            }
        }

        public NodeStat[] nodes = new NodeStat[nodeCount];

        private string targetIP = "";

        //can adjust
        private int timeout = 1000;
        private int interval = 1000;

        /// <summary>
        /// Lowest hop index seen answering from the target; workers more than two beyond it stop.
        /// </summary>
        private int maxIndex = TraceTask.nodeCount;
        /// <summary>
        /// Counts down as workers exit, so TaskFinished fires once after the last one.
        /// </summary>
        private int aliveWorkerCount = TraceTask.nodeCount;

        Thread[] workers = new Thread[TraceTask.nodeCount];

        public TraceTask(string ip)
        {
            this.targetIP = ip;
            for (int i = 0; i < TraceTask.nodeCount; i++)
            {
                this.nodes[i] = new NodeStat(i);
            }
        }

        public void Start()
        {
            Console.WriteLine("IP: {0}", targetIP);
            // Stops and waits for the workers of an earlier run, which may still be in their last
            // probe and sleep, so they never run beside the new ones.
            this.tracing = false;
            foreach (var old in this.workers)
            {
                if (old != null)
                {
                    old.Join();
                }
            }
            this.aliveWorkerCount = TraceTask.nodeCount;
            this.tracing = true;
            this.maxIndex = TraceTask.nodeCount;

            for (int i = 0; i < TraceTask.nodeCount; i++)
            {
                // Each node is cleared before its worker starts, so no worker saves into stale
                // stats.
                this.nodes[i].Clear();
                var worker = new Thread(this.WorkerThread);
                this.workers[i] = worker;
                // Background threads do not keep the process alive after the main thread ends.
                worker.IsBackground = true;
                // The index is passed boxed and read back in WorkerThread.
                worker.Start(i);
            }
        }

        public void ResetStat() {
            for (int i = 0; i < TraceTask.nodeCount; i++)
            {
                this.nodes[i].ResetStat();
            }
        }

        public void Abort()
        {
            System.Console.WriteLine("AbortTask");
            this.tracing = false;
        }

        private void WorkerThread(Object msg)
        {
            int index = (int)msg;

            // Worker 0 uses TTL 127 to reach the target; e.g. worker 3 sends TTL 4.
            int current_ttl = index;
            if (index == 0)
            {
                current_ttl = 126;
            }

            // Worker 0 always passes the index test, since maxIndex never drops below 1; e.g. with
            // maxIndex 9, workers 12 to 40 leave after their current round.
            while (this.tracing && index <= this.maxIndex + 2)
            {
                Stopwatch watch = Stopwatch.StartNew();

                // In brief mode hop workers skip the probe but still sleep, so they resume at once
                // when detail mode returns.
                if (index == 0 || !this.brief)
                {
                    Ping pingSender = new Ping();
                    PingOptions options = new PingOptions();
                    options.DontFragment = true;
                    options.Ttl = current_ttl + 1;

                    byte[] bytes = Encoding.ASCII.GetBytes("aaaa");

                    string ip = "";
                    int returned = 0;
                    long rtt = 0;
                    string nodeName = "*";

                    try
                    {
                        PingReply pingReply = pingSender.Send(targetIP, timeout, bytes, options);
                        // Only a reply from the target reports its own RoundtripTime; for an
                        // expired TTL the time is read from the stopwatch and kept at least 1.
                        if (pingReply.Status == IPStatus.Success)
                        {
                            ip = pingReply.Address.ToString();
                            returned = 1;
                            rtt = pingReply.RoundtripTime;
                            nodeName = pingReply.Address.ToString();
                        }
                        else if (pingReply.Status == IPStatus.TtlExpired)
                        {
                            ip = pingReply.Address.ToString();
                            returned = 1;
                            rtt = Math.Max(1, watch.ElapsedMilliseconds);
                            nodeName = pingReply.Address.ToString();
                        }
                        else
                        {
                            // Timeouts and other statuses count as lost and store BrokenRTT.
                            ip = "*";
                            returned = 0;
                            rtt = Config.BrokenRTT;
                            nodeName = "*";
                        }

                        if (index == 0)
                        {
                            System.Console.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", index, ip, returned, rtt, nodeName, pingReply.Status);
                        }

                        this.SaveNodeStat(index, ip, returned, rtt, nodeName);
                    }
                    catch (PingException)
                    {
                        // A PingException is stored as a lost probe; any other exception skips
                        // saving for this round.
                        ip = "*";
                        returned = 0;
                        rtt = Config.BrokenRTT;
                        nodeName = "*";
                        this.SaveNodeStat(index, ip, returned, rtt, nodeName);
                    }
                    catch (Exception)
                    {

                    }
                    pingSender.Dispose();
                }

                watch.Stop();
                // Pads each round to interval, so one probe per second unless the ping took
                // longer.
                if (watch.ElapsedMilliseconds < interval)
                {
                    Thread.Sleep((int)(interval - watch.ElapsedMilliseconds));
                }
            }

            this.DescAliveWorkerCount();
        }

        private void DescAliveWorkerCount()
        {
            lock (workerCountlocker)
            {

                this.aliveWorkerCount--;
                if (aliveWorkerCount == 0)
                {
                    Console.WriteLine("All workers finished");
                    // The handler runs on the worker thread that exits last, while holding
                    // workerCountlocker.
                    var handler = this.TaskFinished;
                    if (handler != null)
                    {
                        handler.Invoke(this, new TaskFinishedEventArgs());
                    }
                }
            }
        }

        private void SaveNodeStat(int index, string ip, int returned, long rtt, string name)
        {
            lock (locker)
            {
                var node = nodes[index];

                node.Save(ip, returned, rtt, name);

                // The first hop whose reply comes from the target ends the route; e.g. if workers
                // 7 and 9 both see the target, maxIndex becomes 7.
                if (node.ip == this.targetIP && this.maxIndex > index && index > 0)
                {
                    this.maxIndex = index;
                }
            }
        }

        public List<string> GetNodeStat()
        {
            lock (locker)
            {
                var data = new List<string>();

                // Highest index with a real name; the hop rows stop before it or before the first
                // hop that answered from the target, whichever comes first.
                int lastIndex = 0;
                for (int i = 0; i < this.nodes.Length; i++)
                {
                    var node = this.nodes[i];
                    if (node.name != "" && node.name != "*")
                    {
                        lastIndex = i;
                    }
                }

                for (int i = 0; i < this.nodes.Length; i++)
                {
                    var node = this.nodes[i];

                    if (i == 0)
                    {
                        // The target row is labelled with the traced address rather than the reply
                        // name.
                        data.Add(node.GetStatLine(this.targetIP));
                    }
                    else
                    {

                        if (node.ip == this.targetIP || i == lastIndex)
                        {
                            break;
                        }

                        data.Add(node.GetStatLine(null));
                    }
                }

                return data;
            }
        }

        public List<int> GetLags()
        {
            lock (locker)
            {
                if (this.nodes.Count() == 0)
                {
                    return new List<int>();
                }

                // Answered round-trip times of the target, oldest first.
                return this.nodes[0].GetLags();
            }
        }

        public long GetTaskLastRTT()
        {
            lock (locker)
            {
                if (this.nodes.Count() == 0)
                {
                    return 0;
                }

                return this.nodes[0].last;
            }
        }

        public long GetTaskLostPercent()
        {
            lock (locker)
            {
                if (this.nodes.Count() == 0)
                {
                    return 100;
                }

                return this.nodes[0].lost;
            }
        }

        public long GetTaskRecentLostPercent()
        {
            lock (locker)
            {
                if (this.nodes.Count() == 0)
                {
                    return 100;
                }

                return this.nodes[0].recentLost;
            }
        }
    }
}
