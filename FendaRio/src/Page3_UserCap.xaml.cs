/*
 * Handles events from search, card, employee ID and name text boxes, from check boxes, from user
 * buttons and from a user-name combo box on a page. Only the constructor does work, building the
 * page's XAML controls. Every handler here has an empty body, so these control events change
 * nothing through this code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendaRio
{
    public partial class Page3_UserCap : Page
    {
        public Page3_UserCap()
        {
            // This must run before any named control field is touched, since it creates them.
            InitializeComponent();
        }

        private void txt_search_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txt_CardNo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void txt_EmployID_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void txt_EmployID_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txt_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void txt_FirstName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void chk_Authorized_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void chk_DBAll_Click(object sender, RoutedEventArgs e)
        {
         
        }

        /// <summary>
        /// Deleting, creating and sending users run no code here either; a click only enters an
        /// empty handler.
        /// </summary>
        private void btn_DelUser_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void btn_NewUser_Click(object sender, RoutedEventArgs e)
        {
          
        }        

        private void btn_SendUserAllReaders_Click(object sender, RoutedEventArgs e)
        {
          
        }

        private void cmb_SW3_UserName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        private void chk_All_Click(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
