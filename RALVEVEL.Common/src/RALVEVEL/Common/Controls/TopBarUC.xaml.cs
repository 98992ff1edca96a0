/*
 * Top bar that shows the user name, subsidiary name, message, operation date and a running clock.
 * The four dependency properties are copied into their labels only when the control loads, so
 * values set later appear on the next load. Loading also starts a one-second DispatcherTimer whose
 * ticks refresh the clock and raise MinuteCompleted at each whole minute, and Dispose stops that
 * timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RALVEVEL.Common.Controls
{
    public partial class TopBarUC : UserControl, IDisposable
    {
        public delegate void MinuteCompletedEventHandler();
        public event MinuteCompletedEventHandler MinuteCompleted;

        public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register("UserName", typeof(string), typeof(TopBarUC), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty SubsidiaryNameProperty = DependencyProperty.Register("SubsidiaryName", typeof(string), typeof(TopBarUC), new FrameworkPropertyMetadata(""));
        /// <summary>
        /// Defaults to null, which leaves the date label empty.
        /// </summary>
        public static readonly DependencyProperty OperationDateProperty = DependencyProperty.Register("OperationDate", typeof(DateTime?), typeof(TopBarUC), new FrameworkPropertyMetadata());
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(TopBarUC), new FrameworkPropertyMetadata(""));
        /// <summary>
        /// Created on each Loaded and stopped by Dispose; it is null before the first load and
        /// after Dispose.
        /// </summary>
        private DispatcherTimer timer;
        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }
        public string SubsidiaryName
        {
            get { return (string)GetValue(SubsidiaryNameProperty); }
            set { SetValue(SubsidiaryNameProperty, value); }
        }
        public DateTime? OperationDate
        {
            get { return (DateTime?)GetValue(OperationDateProperty); }
            set { SetValue(OperationDateProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public TopBarUC()
        {
            this.InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Called directly so the clock shows the time at once instead of one second later.
            SetHour(null, null);
            // A control loaded again stops the clock of its earlier load, so one clock runs.
            timer?.Stop();
            timer = new DispatcherTimer();
            timer.Tick += SetHour;
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Start();

            lbUserName.Content = UserName;
            lbSubsidiaryName.Content = SubsidiaryName;
            lbMessage.Content = Message;

            if (OperationDate.HasValue)
            {
                // The date is written as year-month-day with zero padding after the Spanish label
                // text.
                lbOperationDate.Content = "Fecha de operación: " + OperationDate.Value.ToString("yyyy-MM-dd");
                return;
            }
            lbOperationDate.Content = "";
        }
        private void SetHour(object sender, EventArgs e)
        {
            // 24-hour time, so a quarter past two in the afternoon shows as 14:15:00.
            lbHour.Content = DateTime.Now.ToString("HH:mm:ss");
            // Fires on any call where the current second is 0, so about once a minute, including
            // the direct call from Loaded if the control loads at second 0.
            if (DateTime.Now.Second == 0 && MinuteCompleted != null)
            {
                MinuteCompleted();
            }
        }
        public void Dispose()
        {
            // The null check makes a Dispose before the first load, or a second Dispose, do
            // nothing.
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }
    }
}
