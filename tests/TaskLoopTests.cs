/*
 * Starts TaskClient.Excute on its own thread and polls every 200 ms, for at most 20 s, until the
 * queued sub-task's result appears. It then checks that Cancel ends the loop thread within 10 s
 * and that the batch was reported exactly once.
 */
using CommonTask;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace Tests
{
    public class TaskLoopTests
    {
        [Fact]
        public void LoopRunsAQueuedBatchAndStopsOnCancel()
        {
            Stub.Queue("task.example", new { subTaskId = "loop-1", taskId = "loop", url = "600001", originType = "TB", token = "t" });
            var client = new TaskClient();
            var loop = new Thread(client.Excute);
            loop.Start();
            var watch = Stopwatch.StartNew();
            while (Stub.Results("task.example", "loop-1").Length == 0 && watch.ElapsedMilliseconds < 20000)
            {
                Thread.Sleep(200);
            }
            client.Cancel();
            Assert.True(loop.Join(10000));
            Assert.Single(Stub.Results("task.example", "loop-1"));
        }
    }
}
