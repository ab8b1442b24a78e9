/*
 * Dialog that asks which report to produce and returns the choice through Result. The selected
 * combo box item's Uid, parsed as an integer, picks one of the four TypeReport values. Date-based
 * types show the date pickers and yield two dates, while Z-report types show a text box and yield
 * its text. The report button stays disabled until a date type is picked or a Z-report number is
 * typed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Resto.Front.Api.DallaTra.Resourses;

namespace Resto.Front.Api.DallaTra.Windows.View
{ 
	/// <summary>
	/// Interaction logic for WindowUsers.xaml
	/// </summary>
	public partial class WindowUsers : Window
    {
        /// <summary>
        /// Values 0 to 3, matched against each combo item's parsed Uid.
        /// </summary>
        private enum TypeReport
        {
            ByDateFyll,
            ByDateShort,
            ByZReportNumberFyll,
            ByZReportNumberShort
        }

        private int selectedReportId = -1;
        /// <summary>
        /// Holds the report id and two strings. Date reports give the start and end dates as ddMMyy
        /// (day, month, two-digit year); Z-report reports give the typed number and an empty
        /// string. It stays null until a report is generated.
        /// </summary>
        public Tuple<int, string, string> Result { get; private set; }

        public WindowUsers()
        {
            InitializeComponent();
            ReportButton.IsEnabled = false;
            startDatePicker.SelectedDate = DateTime.Now;
            endDatePicker.SelectedDate = DateTime.Now;
            InitLanguage();
            zReportNumberTextBox.TextChanged += ZReportNumberTextBox_TextChanged;
        }

        private void GenerateReportButton_Click(object sender, RoutedEventArgs e)
        {
            // TryParse sets the id to 0 on failure, so isParse guards the date branch. Since 0
            // matches neither Z-report value, a failed parse sets no result and leaves the dialog
            // open.
            bool isParse = int.TryParse((ReportTypeComboBox.SelectedItem as ComboBoxItem)?.Uid, out selectedReportId);
            if ((selectedReportId == (int)TypeReport.ByDateFyll
                || selectedReportId == (int)TypeReport.ByDateShort)
                && isParse)

            {
                // A picker with no date gives an empty string.
                string startDate = startDatePicker.SelectedDate?.ToString("ddMMyy") ?? "";
                string endDate = endDatePicker.SelectedDate?.ToString("ddMMyy") ?? "";
                Result = Tuple.Create(selectedReportId, startDate, endDate);
                // Setting DialogResult closes the window when it was opened with ShowDialog.
                DialogResult = true;
            }
            else if (selectedReportId == (int)TypeReport.ByZReportNumberFyll
                || selectedReportId == (int)TypeReport.ByZReportNumberShort)
            {
                string text = zReportNumberTextBox.Text;
                Result = Tuple.Create(selectedReportId, text, string.Empty);
                DialogResult = true;
            }
        }

        private void ReportTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This local shadows the field, which is set only on the button click.
            int selectedReportId = int.Parse((ReportTypeComboBox.SelectedItem as ComboBoxItem)?.Uid);

            if (selectedReportId == (int)TypeReport.ByDateFyll || selectedReportId == (int)TypeReport.ByDateShort)
            {
                dateRangePanel.Visibility = Visibility.Visible;
                zReportNumberTextBox.Visibility = Visibility.Hidden;
                reportlable.Visibility = Visibility.Hidden;
                ReportButton.IsEnabled = true;

                return;
            }

            ReportButton.IsEnabled = false;

            dateRangePanel.Visibility = Visibility.Hidden;
            reportlable.Visibility = Visibility.Visible;
            zReportNumberTextBox.Visibility = Visibility.Visible;
            // Clearing the box keeps the button disabled until a new number is entered.
            zReportNumberTextBox.Text = string.Empty;
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void InitLanguage()
        {
            reportlable.Content = Resource.LableTextEnterZReportNumber;
            LableHead.Content = Resource.LableTextSelectReportType;

            var comboBoxText = new System.Collections.Generic.List<string>()
            {
                Resource.ComboBoxItemByDatefull,
                Resource.ComboBoxItemByDateshort,
                Resource.ComboBoxItemByZReportNumberfyll,
                Resource.ComboBoxItemByZReportNumbershort
            };

            // Texts are assigned by position, so the items must appear in the same order as the
            // list above. Tag receives the index.
            for (int i = 0; i < ReportTypeComboBox.Items.Count; i++)
            {
                var item = (ComboBoxItem)ReportTypeComboBox.Items[i];
                item.Content = comboBoxText[i];  
                item.Tag = i;  
            }

            ReportButton.Content = Resource.ButtonGenerateReport;
            CancelButton.Content = Resource.ButtonTextCancel;
        }

        private void ZReportNumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Any non-empty text enables the button, and the text is passed on as typed.
            ReportButton.IsEnabled = !string.IsNullOrEmpty(zReportNumberTextBox.Text);

        }
    }
}
