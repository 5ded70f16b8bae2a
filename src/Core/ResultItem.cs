/*
 * Holds one result as public mutable fields, defaulting to zero counts, empty strings and a zero
 * delay.
 */
using System;

namespace ZentralAudiometer.Core
{
    class ResultItem
    {
        public int isi = 0;
        public string side = "";
        public int repeatRight = 0;
        public int repeatLeft = 0;
        public int repeatCenter = 0;
        public TimeSpan answerDelay = new TimeSpan();
        public string result = "";
    }
}
