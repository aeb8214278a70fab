/*
 * Runs one background thread that polls a shared message queue. Each pass takes at most one item
 * and hands it to the receiver chosen by the item's ItemType, then sleeps 300 ms. Start and Stop
 * switch the _running flag under a lock on the queue object. Stop then joins the thread, so it
 * returns only after the current pass ends.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public class MQProcessor: IMQProcessor
    {
        private bool _running = false;
        private Thread _thread = null;
        private IMessageQueue _warnMessageQueue;

        static MQProcessor()
        {
        }

        public MQProcessor(IMessageQueue warnMessageQueue)
        {
            _warnMessageQueue = warnMessageQueue;
        }

        public void Start()
        {
            // Locking on the queue serialises Start and Stop, so two concurrent Starts cannot both
            // create a thread.
            lock (_warnMessageQueue)
            {
                if (_running){
                    return;
                }

                // The flag is set before the thread starts, so the loop condition in DoProcess
                // already holds when the thread first checks it.
                _running = true;
                _thread = new Thread(DoProcess);
                _thread.Start();
            }
        }

        public void Stop()
        {
            lock (_warnMessageQueue)
            {
                if (_running)
                {
                    _running = false;
                }
            }

            // The join happens outside the lock. It can take up to one 300 ms sleep plus the time
            // spent on the message being handled.
            WaitToStop();
        }

        public void Notify()
        {
        }

        public void WaitToStop()
        {
            if (_thread == null){
                return;
            }

            try
            {
                // Join blocks until DoProcess leaves its loop. Any exception from it is swallowed
                // so that Stop always returns.
                _thread.Join();
            }
            catch
            {
            }
        }

        private void DoProcess(){
    
            while (_running)
            {
                MessageItem messageItem = null;
                try
                {
                    // Checking Count first avoids a dequeue attempt on an empty queue. If another
                    // consumer drains the queue in between, Dequeue can still return null.
                    if (_warnMessageQueue.Count > 0)
                    {
                        messageItem = _warnMessageQueue.Dequeue();
                        // The receiver is chosen by ItemType. Exceptions from creating or running
                        // it reach the catch below, so one bad message does not stop the loop.
                        IWarnMessageReciver messageReceiver = new MessageReceiverFactory().Create(messageItem.ItemType);
                        if (messageReceiver != null)
                        {
                            MessageReceivedEventArgs e = new MessageReceivedEventArgs() 
                            { 
                                Context = messageItem.Context,
                                MessageItem = messageItem
                            };
                            messageReceiver.MessageReceived(e);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Kingdee.BOS.Log.Logger.Error("BOS", ex.Message, ex);
                }

                // The loop sleeps after every pass, including empty ones, so it handles at most
                // about three messages per second.
                Thread.Sleep(300);
            }

            // Clearing the thread field after the loop means a later WaitToStop finds null and
            // returns at once.
            _thread = null;
        }
    }
}
