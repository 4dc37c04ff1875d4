using System;

namespace HikActivity
{
    class Class_References
    {
        public Class_References()
        {

        }

        /// <summary>
        /// Static and shared process-wide; holds -1 until other code assigns it.
        /// </summary>
        public static int m_UserID = -1;
        /// <summary>
        /// Folder the assembly loads from, which can differ from the working directory.
        /// </summary>
        public static string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;

    }
}
