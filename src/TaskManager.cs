/*
 * Runs one TraceTask per target address and turns their hop statistics into what the window shows.
 * StartTrace replaces the task list and starts the new tasks, StopTrace asks each to stop, and the
 * Get methods read from the tasks while they run. Only the first task feeds GetMonResult and
 * GetMonLags; GetMonStats reports every task.
 */
using System;
using System.Collections.Generic;

using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace JX3NetAssist
{
    public class TaskManager
    {
        public bool tracing = false;

        /// <summary>
        /// Times the gap between GetMonResult calls; StartTrace restarts it.
        /// </summary>
        public Stopwatch watch = Stopwatch.StartNew();

        public List<TraceTask> tasks = new List<TraceTask>();

        public List<string> ips;

        public void StartTrace(List<string> ips)
        {
            System.Console.WriteLine("TraceIPs");
            this.tasks.Clear();
            this.watch.Reset();
            this.watch.Start();

            tracing = true;
            this.ips = ips;


            // With no addresses, tracing is still marked on but no task is created.
            if (this.ips.Count == 0) {
                return;
            }

            foreach (var ip in ips)
            {
                var task = new TraceTask(ip);
                this.tasks.Add(task);
                task.Start();
            }
        }

        public void StopTrace()
        {
            System.Console.WriteLine("StopTrace");
            this.tracing = false;
            watch.Stop();
            foreach (var task in this.tasks)
            {
                // Abort only clears a flag; each worker ends after its current probe and sleep.
                task.Abort();
            }
        }

        public MonResult GetMonResult() {

            // span is the milliseconds since the previous call, or since StartTrace for the first;
            // the watch restarts so each call measures its own period.
            var span = watch.ElapsedMilliseconds;

            watch.Reset();
            watch.Start();

            if (this.tasks.Count == 0)
            {
                return new MonResult(span);
            }
            
            var task = this.tasks[0];

            task.GetNodeStat();

            var result = new MonResult(span);

            for (int ni = 0; ni < result.nets.Length; ni++)
            {
                // Every slot starts at the target grade, so each group can only get better than the
                // target, never worse.
                result.nets[ni] = task.nodes[0].grade;
            }
            // When a task exists, slot 0 is set to excellent; slot 4 keeps the target's own grade.
            result.nets[0] = Grade.EXCELLENT;

            var privateGrade = result.nets[1];
            var publicGrade = result.nets[2];
            var exitGrade = result.nets[3];

            foreach (var node in task.nodes)
            {
                if (node.grade != Grade.NULL)
                {
                    // Higher Grade values are worse, so this keeps the best grade found in each
                    // group: a group is as bad as the target only where all of its hops are.
                    if (node.nettype == NetType.PRIVATE && node.grade < privateGrade)
                    {
                        privateGrade = node.grade;
                    }
                    if (node.nettype == NetType.PUBLIC && node.grade < publicGrade)
                    {
                        publicGrade = node.grade;
                    }
                    // The exit hop takes the grade of the last public hop, other than the target,
                    // that is no worse than the target; later hops overwrite earlier ones.
                    if (node.nettype == NetType.PUBLIC && node.name != task.nodes[0].name && node.grade <= task.nodes[0].grade)
                    {
                        exitGrade = node.grade;
                    }
                }
            }

            result.nets[1] = privateGrade;
            result.nets[2] = publicGrade;
            result.nets[3] = exitGrade;
            return result;
        }

        public void ResetStat()
        {
            foreach (var task in this.tasks)
            {
                task.ResetStat();
            }
        }

        /// <summary>
        /// One list per task, each holding the target row followed by hop rows from
        /// TraceTask.GetNodeStat.
        /// </summary>
        public List<List<string>> GetMonStats()
        {
            var ret = new List<List<string>>();

            if (this.tasks.Count == 0)
            {
                return ret;

            }

            foreach (var task in this.tasks)
            {
                var data = task.GetNodeStat();
                ret.Add(data);
            }

            return ret;
        }

        /// <summary>
        /// Returns the answered round-trip times of the first task's target, oldest first, or an
        /// empty list when no task runs.
        /// </summary>
        public List<int> GetMonLags()
        {
            if (tasks.Count == 0)
            {
                return new List<int>();
            }

            return tasks[0].GetLags();
        }

        /// <summary>
        /// In brief mode each task still probes its target, but the hop workers send nothing.
        /// </summary>
        public void BriefMode()
        {
            foreach (var task in this.tasks)
            {
                task.brief = true;
            }
        }

        public void DetailMode()
        {
            foreach (var task in this.tasks)
            {
                task.brief = false;
            }
        }

    }
}
