/*
 * A model with nine properties, eight strings and one int, each paired with a private field. Every
 * string getter returns null and OnTrialDays returns 0. Every setter discards its value, so the
 * fields keep their defaults, and anything assigned, including by a JSON deserializer calling the
 * setters, is lost.
 */
using System.Runtime.CompilerServices;

namespace PDFConvert.Common.Models
{
    public class ResInfo
    {
        private string _OnTrial;        
        public string OnTrial
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private int _OnTrialDays;
        /// <summary>
        /// OnTrialDays is the only non-string member, and its getter returns 0, so any check on
        /// remaining days reads zero whatever was assigned.
        /// </summary>
        public int OnTrialDays
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return 0; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _OlVersion;
        public string OlVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _LoadUrl;
        public string LoadUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        /// <summary>
        /// Regstat, Reginfo, RegDate and VerDate are plain strings, so no date or status parsing
        /// happens here; like the other string getters, they return null.
        /// </summary>
        private string _Regstat;
        public string Regstat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }
        private string _Reginfo;
        public string Reginfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _RegDate;
        public string RegDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _VerDate;
        public string VerDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _UpdateMemo;
        public string UpdateMemo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

    }
}
