/*
 * A model with ten string properties, each paired with a private field. Every getter returns null
 * and every setter discards its value, so the fields stay null and nothing assigned, by code or by
 * a JSON deserializer calling the setters, can be read back.
 */
using System.Runtime.CompilerServices;

namespace PDFConvert.Common.Models
{
    public class UserStatInfo
    {
        private string _permissions_describe;
        public string permissions_describe
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _start_date;
        /// <summary>
        /// start_date and package_validity are strings, not DateTime values, so nothing is parsed
        /// or validated here, and both read back as null.
        /// </summary>
        public string start_date
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _package_validity;
        public string package_validity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _unused_machine_code;
        public string unused_machine_code
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _u_id;
        public string u_id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _result_code;
        /// <summary>
        /// result_code is a string, and its setter drops the value, so code comparing it after
        /// assignment always sees null.
        /// </summary>
        public string result_code
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _permissions;
        public string permissions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _login_method;
        /// <summary>
        /// login_method, u_name and head_portrait follow the same pattern: each setter ignores its
        /// argument and each getter returns null.
        /// </summary>
        public string login_method
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _u_name;
        public string u_name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        private string _head_portrait;
        public string head_portrait
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }
    }
}
