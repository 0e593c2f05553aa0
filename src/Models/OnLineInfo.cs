/*
 * A model with errno, errmsg and res properties and matching private fields. Every getter returns
 * null and every setter discards its value, so the fields are never read or written and an
 * assigned value never comes back.
 */
using System.Runtime.CompilerServices;

namespace PDFConvert.Common.Models
{
    public class OnLineInfo
    {
        private string _errno;
        public string errno
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _errmsg;
        public string errmsg
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private ResInfo _res;
        public ResInfo res
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }
    }
}
