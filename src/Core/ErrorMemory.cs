/*
 * Keeps a fixed-size ring of boolean flags, all false at first; setValue writes at the cursor and
 * advances it, overwriting the oldest flag after wrapping.
 */
using System;
using System.Collections.Generic;

namespace ZentralAudiometer.Core
{
    class ErrorMemory : List<bool> 
    {
        private int _ixCurrent;

        public ErrorMemory(int size) : base(size)
        {
            for (int i = 0; i < size; i++)
            {
                this.Add(false);
            }
            _ixCurrent = 0;
        }

        internal bool getValue(int i)
        {
            // Index is an absolute slot, not relative to the newest write.
            return this[i];
        }

        internal void setValue(bool p)
        {
            this[this._ixCurrent] = p;
            this._ixCurrent++;
            // With size 4, the fifth write lands in slot 0 again.
            if (this._ixCurrent >= this.Count)
            {
                this._ixCurrent = 0;
            }
        }
    }
}
