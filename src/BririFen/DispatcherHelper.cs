/*
 * DoEvents runs a nested dispatcher loop until a Background-priority callback clears the frame, so
 * work queued at higher priority is processed first.
 */
using System.Windows.Threading;

namespace BririFen
{
    public static class DispatcherHelper
    {
        /* 让当前线程的调度器处理一次排队中的消息 */
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
