/*
 * Holds the program's shared settings as static properties: the database choice and SQL
 * credentials set by Page0, the workstation identity, and the link and event references filled in
 * during install. No value is checked here, and readers compare DB_Type with "SQL" and treat
 * anything else as Access.
 */
using System;
using System.Collections.Generic;
using Microsoft.CSharp;
using System.Windows;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;

namespace ValroZa
{
    class Class_References
    {
        public static string DB_Type { get; set; }
        public static string DB_Info_String { get; set; }
        public static string DB_SQLInstanceName { get; set; }
        public static string SQL_Login { get; set; }
        /// <summary>
        /// Holds the password as typed, in plain text; only the registry copy is encrypted.
        /// </summary>
        public static string SQL_PW { get; set; }

        public static string Config_Type { get; set; }

        public static string PC_Name { get; set; }

        public static string PC_Reference { get; set; }

        /// <summary>
        /// Stays 0 until Install_ExtLink sets it, and Install_ExtLink_Message reads it together
        /// with PC_Send_Ref.
        /// </summary>
        public static int PC_Listen_Ref { get; set; }

        public static int PC_Send_Ref { get; set; }

        public static int Virtual_Reader_Ref { get; set; }

        public static int Event_Ref_510 { get; set; }
        public static int Event_Ref_512 { get; set; }
        public static int Event_Ref_514 { get; set; }
        public static int Event_Ref_516 { get; set; }

        public static int EventTrig_Ref_510 { get; set; }
        public static int EventTrig_Ref_512 { get; set; }
        public static int EventTrig_Ref_514 { get; set; }
        public static int EventTrig_Ref_516 { get; set; }

        public static string Install_Config { get; set; }

        public static List<Tuple<string, string>> PC_List = new List<Tuple<string, string>>(); //PC_Reference, PC Name
    }
}
