/*
 * Lets the user edit a 16-bit mask with the CheckBox children of CheckGPList. The constructor sets
 * each box from one bit of uDisorder, and clicks on a box or on CheckAll change the mask and show
 * it in hex in TextDisorderEx. OK passes the mask to MainWindow.MainForm1.DisorderEx and closes
 * the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace BririFen
{
    /// <summary>
    /// Disorder.xaml 的交互逻辑
    /// </summary>
    public partial class Disorder : Window
    {
        /// <summary>
        /// Starting mask; bit i sets the i-th CheckBox in CheckGPList.
        /// </summary>
        ushort uDisorder = 0x77d6;
        public Disorder()
        {
            InitializeComponent();

            int i = 0;
            // Only CheckBox children advance i, so other elements in the panel don't shift which
            // bit each box gets.
            foreach (UIElement uie in CheckGPList.Children)
            {
                if (uie is CheckBox)
                {
                    (uie as CheckBox).IsChecked = (uDisorder & (0x1 << i++)) != 0;      //CheckGP0..CheckGP15 按顺序对应 uDisorder 的各位
                }
            }
            CheckAll.IsChecked = uDisorder == 0xFFFF;
        }

        private void ButtonDisorderOK_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.MainForm1.DisorderEx = uDisorder;
            this.Close();
        }

        private void CheckGP_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;

            for (int i = 0; i < 16; i++)
            {
                // The bit comes from the box name, e.g. CheckGP3 toggles bit 3 (0x8); a name with
                // no match leaves the mask and the text unchanged.
                if (cb.Name == "CheckGP" + i.ToString())
                {
                    if (cb.IsChecked == true)
                    {
                        uDisorder = (ushort)(uDisorder | (0x1 << i));
                    }
                    else
                    {
                        uDisorder = (ushort)(uDisorder & ~(0x1 << i));
                    }
                    TextDisorderEx.Text = Convert.ToString(uDisorder,16);
                }
            }
        }

        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement uie in CheckGPList.Children)
            {
                if (uie is CheckBox)
                {
                    (uie as CheckBox).IsChecked = true;
                }
            }
            uDisorder = 0xFFFF;
            TextDisorderEx.Text = Convert.ToString(uDisorder,16);
        }
    }
}
