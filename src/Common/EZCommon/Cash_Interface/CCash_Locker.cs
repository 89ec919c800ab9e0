/*
 * Reader-writer gate built on Monitor: many readers may hold it together, while a writer holds it
 * alone. Enter calls block in Monitor.Wait until their condition holds, and Exit calls wake every
 * waiter to recheck.
 */
using System.Threading;

namespace EZCommon.Cash_Interface
{
    public class CCash_Locker
    {
        private int _iReaders;
        private bool _bWriter;

        public void Enter_Read()
        {
            lock (this)
            {
                while (_bWriter)
                {
                    Monitor.Wait(this);
                }
                _iReaders++;
            }
        }

        public void Exit_Read()
        {
            lock (this)
            {
                // An unmatched Exit_Read leaves the count at zero instead of going negative.
                if (_iReaders > 0)
                {
                    _iReaders--;
                }
                Monitor.PulseAll(this);
            }
        }

        public void Enter_Write()
        {
            lock (this)
            {
                // Readers are admitted whenever no writer holds the gate, even while a writer is
                // waiting here.
                while (_bWriter || _iReaders > 0)
                {
                    Monitor.Wait(this);
                }
                _bWriter = true;
            }
        }

        public void Exit_Write()
        {
            lock (this)
            {
                _bWriter = false;
                Monitor.PulseAll(this);
            }
        }
    }
}
