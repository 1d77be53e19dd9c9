/*
 * Runs the clock tab of the device configuration window, plus a few small handlers for the DNS
 * fields and other tabs. A background sender loop sends a CMD 09 query about every 0.9 seconds
 * while the clock tab has focus. The user can edit date, time, AM/PM and time zone by hand, or
 * tick a box that starts a second thread copying the PC clock into those fields every 0.2 seconds.
 * Text-changed handlers paint bad fields red, clear _dateTimePass and enable Ok, and the up/down
 * buttons step whichever field last had keyboard focus. Shared flags such as _clockTabFocus,
 * _stopClock, _stopPcClock and _updateSetClock link the UI thread with the worker threads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;
using System.Linq;
using System.Text;
using System.Windows.Markup;
using System.Xaml;

namespace CALRILIO {
    /// <summary>
    /// Device Configuration menu can:
    /// Read existing device information into textboxes, spinboxes, and comboboxes
    /// Write user-submitted device information to nodes
    /// </summary>
    public partial class DeviceConfiguration : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        //Functions called by interface components:                     (Mouse    Focus)
        private void DnsPrimary4of4_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { DnsPrimary4of4.SelectAll(); }
        /// <summary>
        /// Selecting all text whenever mouse capture changes means a click followed by typing
        /// replaces the field's whole contents instead of inserting into it; each DNS handler below
        /// does the same for its own box.
        /// </summary>
        private void DnsSecondary1of4_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { DnsSecondary1of4.SelectAll(); }
        private void DnsSecondary2of4_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { DnsSecondary2of4.SelectAll(); }
        private void DnsSecondary3of4_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { DnsSecondary3of4.SelectAll(); }
        private void DnsSecondary4of4_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { DnsSecondary4of4.SelectAll(); }
        private void DnsTertiary1of4_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { DnsTertiary1of4.SelectAll(); }
        private void DnsTertiary2of4_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { DnsTertiary2of4.SelectAll(); }
        private void DnsTertiary3of4_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { DnsTertiary3of4.SelectAll(); }
        private void DnsTertiary4of4_IsMouseCapturedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { DnsTertiary4of4.SelectAll(); }
        //Functions:                                                      (Mouse    Focus)
        private void EnableClockTabGroupBox(bool enable) {
            SetClockRadioButton.IsChecked = enable;
            DateTextBlock.IsEnabled = enable;
            CalendarComboBox.IsEnabled = enable;
            HourTextBox.IsEnabled = enable;
            MinuteTextBox.IsEnabled = enable;
            SecondTextBox.IsEnabled = enable;
            AmPmTextBox.IsEnabled = enable;
            TimeUpButton.IsEnabled = enable;
            TimeDownButton.IsEnabled = enable;
            TimezoneComboBox.IsEnabled = enable;
            SyncClockToPcCheckBox.IsEnabled = enable;
        }

        /// <summary>
        /// Runs on the background thread started by SyncClockToPcCheckBox_Checked and loops until
        /// SyncClockToPcCheckBox_Unchecked sets _stopPcClock. Every control write goes through
        /// Dispatcher.Invoke, because WPF controls may only be touched on their owning thread;
        /// Invoke blocks until the UI thread has run the setter.
        /// </summary>
        private void SynchronizeToPcClock() {
            Globals.LogTimestamp("DeviceConfiguration->SynchronizeToPcClock() started");
            //Push PC time to device configuration menu every 0.2 seconds
            while (!_stopPcClock) {
                int day = DateTime.Now.Day;
                int month = DateTime.Now.Month;
                int year = DateTime.Now.Year;
                // Only the date part is kept, so the calendar gets midnight of today rather than
                // the current instant.
                DateTime dt = new DateTime(year, month, day);
                DateTextBlock.Dispatcher.Invoke(new StringCallback(SetDateTextBox), month.ToString() + " / " + day.ToString() + " / " + year.ToString());
                ComboBoxCalendar.Dispatcher.Invoke(new DateTimeCallback(SetComboBoxCalendar), dt);
                // Hour conversion traced: 0 gives AM and becomes 12, 9 gives AM and stays 9, 12
                // gives PM and stays 12, 13 gives PM and becomes 1.
                int hour = DateTime.Now.TimeOfDay.Hours;
                string AmPm = "PM";
                if (hour < 12) AmPm = "AM";
                if (hour > 12) hour -= 12;
                if (hour == 0) hour = 12;
                // Minutes and seconds are padded to two digits, for example 7 becomes "07", to
                // match the form the increment and decrement methods expect, such as "00" and
                // "59".
                string min = DateTime.Now.TimeOfDay.Minutes.ToString();
                if (int.Parse(min) < 10) min = "0" + min;
                string sec = DateTime.Now.TimeOfDay.Seconds.ToString();
                if (int.Parse(sec) < 10) sec = "0" + sec;
                // SetHourTextBox re-parses the string, so the hour is always shown without a
                // leading zero.
                HourTextBox.Dispatcher.Invoke(new StringCallback(SetHourTextBox), hour.ToString());
                MinuteTextBox.Dispatcher.Invoke(new StringCallback(SetMinuteTextbox), min);
                SecondTextBox.Dispatcher.Invoke(new StringCallback(SetSecondTextbox), sec);
                AmPmTextBox.Dispatcher.Invoke(new StringCallback(SetAmPmTextBox), AmPm);
                // A PC time zone that is not in pcTimezonesTable leaves the combo box as it is.
                try { TimezoneComboBox.Dispatcher.Invoke(new IntCallback(SetTimezoneComboBox), pcTimezonesTable[System.TimeZoneInfo.Local.DisplayName]); } catch { }
                // This sleep sets the refresh rate and also bounds how long the thread keeps
                // running after _stopPcClock is set, at most about one 200 ms pass.
                Thread.Sleep(200);
            }
            Globals.LogTimestamp("DeviceConfiguration->SynchronizeToPcClock() ended");
        }

        private void DateTimeTz_IsEnabled(bool true_or_false) {
            DateTextBlock.IsEnabled = true_or_false;
            CalendarComboBox.IsEnabled = true_or_false;
            HourTextBox.IsEnabled = true_or_false;
            MinuteTextBox.IsEnabled = true_or_false;
            SecondTextBox.IsEnabled = true_or_false;
            AmPmTextBox.IsEnabled = true_or_false;
            TimeUpButton.IsEnabled = true_or_false;
            TimeDownButton.IsEnabled = true_or_false;
            TimezoneComboBox.IsEnabled = true_or_false;
        }

        /// <summary>
        /// Shared validator for the minute and second boxes. It first paints the box white on
        /// black, then turns it red on white if any character is not a digit or the parsed value is
        /// outside 0 to 59. It only ever clears _dateTimePass; setting it back to true happens in
        /// CheckHourTextBox and ClockTab_GotFocus. Examples: "7a" fails the digit scan and the
        /// parse, "75" passes the scan but fails the range, and an empty box passes the scan but
        /// int.Parse throws, so the catch paints it red.
        /// </summary>
        private void CheckMinSecTextBox(TextBox tb) {
            SolidColorBrush brushWhiteBackground = new SolidColorBrush(Colors.White);
            SolidColorBrush brushBlackForeground = new SolidColorBrush(Colors.Black);
            SolidColorBrush brushRedBackground = new SolidColorBrush(Colors.Red);
            SolidColorBrush brushWhiteForeground = new SolidColorBrush(Colors.White);
            tb.Background = brushWhiteBackground;
            tb.Foreground = brushBlackForeground;
            //Check for non-integer value in min/sec text box. If so, highlight field red
            for (int i = 0; i < tb.Text.Length; i++) {
                if (tb.Text[i] < '0' || tb.Text[i] > '9') {
                    tb.Background = brushRedBackground;
                    tb.Foreground = brushWhiteForeground;
                    //The user will not be allowed to click the Ok button
                    _dateTimePass = false;
                }
            }
            //Check for out-of-range text box value. If so, highlight field red
            try {
                if (int.Parse(tb.Text) < 0 || int.Parse(tb.Text) > 59) {
                    tb.Background = brushRedBackground;
                    tb.Foreground = brushWhiteForeground;
                    //The user will not be allowed to click the Ok button
                    _dateTimePass = false;
                }
            } catch {
                tb.Background = brushRedBackground;
                tb.Foreground = brushWhiteForeground;
                //The user will not be allowed to click the Ok button
                _dateTimePass = false;
            }
        }

        /// <summary>
        /// Steps the hour back on a 12-hour dial. "12" first flips AM/PM and then becomes 11, and
        /// "1" or "01" wraps to "12" with no flip, so 12 PM goes to 11 AM. Text that does not parse
        /// lands in the catch and is reset to "12".
        /// </summary>
        private void DecrementHour() {
            try {
                //At the edge: switch AM/PM
                if (HourTextBox.Text == "12") IncrementDecrementAmPm();
                //Check for edge condition; wrap around
                if ((HourTextBox.Text == "1") || (HourTextBox.Text == "01")) HourTextBox.Text = "12";
                //All other cases
                else HourTextBox.Text = (int.Parse(HourTextBox.Text) - 1).ToString();
            } catch {
                HourTextBox.Text = "12";
            }
            HourTextBox.SelectAll();
        }

        /// <summary>
        /// "00" wraps to "59" and borrows from the hour through DecrementHour. Other values drop by
        /// one and are re-padded, so "10" becomes "9" and then "09". Unparseable text is reset to
        /// "59" without borrowing.
        /// </summary>
        private void DecrementMin() {
            try {
                //Check for edge condition; wrap around
                if (MinuteTextBox.Text == "00") {
                    MinuteTextBox.Text = "59";
                    DecrementHour();
                }
                //All other cases
                else MinuteTextBox.Text = (int.Parse(MinuteTextBox.Text) - 1).ToString();
                if (MinuteTextBox.Text.Length == 1) MinuteTextBox.Text = "0" + MinuteTextBox.Text;
            } catch {
                MinuteTextBox.Text = "59";
            }
            MinuteTextBox.SelectAll();
        }

        /// <summary>
        /// Same pattern as DecrementMin one level down: "00" wraps to "59" and borrows a minute,
        /// which can cascade into the hour. For example 1:00:00 PM becomes 12:59:59 PM, and
        /// 12:00:00 PM becomes 11:59:59 AM.
        /// </summary>
        private void DecrementSec() {
            try {
                //Check for edge condition; wrap around
                if (SecondTextBox.Text == "00") {
                    SecondTextBox.Text = "59";
                    DecrementMin();
                }
                //All other cases
                else SecondTextBox.Text = (int.Parse(SecondTextBox.Text) - 1).ToString();
                if (SecondTextBox.Text.Length == 1) SecondTextBox.Text = "0" + SecondTextBox.Text;
            } catch {
                SecondTextBox.Text = "59";
            }
            SecondTextBox.SelectAll();
        }

        /// <summary>
        /// The AM/PM flip happens when leaving 11, so 11 AM becomes 12 PM, and 12 wraps to 1 with
        /// no flip. The flip is checked before the hour is rewritten, so it sees the old value.
        /// Unparseable text is reset to "1".
        /// </summary>
        private void IncrementHour() {
            try {
                //At the edge: switch AM/PM
                if (HourTextBox.Text == "11") IncrementDecrementAmPm();
                //Check for edge condition; wrap around
                if (HourTextBox.Text == "12") HourTextBox.Text = "1";
                //All other cases
                else HourTextBox.Text = (int.Parse(HourTextBox.Text) + 1).ToString();
            } catch {
                HourTextBox.Text = "1";
            }
            HourTextBox.SelectAll();
        }

        /// <summary>
        /// "59" wraps to "00" and carries into the hour, so 11:59 AM becomes 12:00 PM. Other values
        /// rise by one and are padded. Unparseable text becomes "00" without a carry.
        /// </summary>
        private void IncrementMin() {
            try {
                //Check for edge condition; wrap around
                if (MinuteTextBox.Text == "59") {
                    MinuteTextBox.Text = "00";
                    IncrementHour();
                }
                //All other cases
                else MinuteTextBox.Text = (int.Parse(MinuteTextBox.Text) + 1).ToString();
                if (MinuteTextBox.Text.Length == 1) MinuteTextBox.Text = "0" + MinuteTextBox.Text;
            } catch {
                MinuteTextBox.Text = "00";
            }
            MinuteTextBox.SelectAll();
        }

        /// <summary>
        /// "59" wraps to "00" and carries a minute, which can cascade into the hour and AM/PM.
        /// Unparseable text becomes "00" without a carry.
        /// </summary>
        private void IncrementSec() {
            try {
                //Check for edge condition; wrap around
                if (SecondTextBox.Text == "59") {
                    SecondTextBox.Text = "00";
                    IncrementMin();
                }
                //All other cases
                else SecondTextBox.Text = (int.Parse(SecondTextBox.Text) + 1).ToString();
                if (SecondTextBox.Text.Length == 1) SecondTextBox.Text = "0" + SecondTextBox.Text;
            } catch {
                SecondTextBox.Text = "00";
            }
            SecondTextBox.SelectAll();
        }

        /// <summary>
        /// Any text other than exactly "AM", including an invalid entry, is replaced with "AM".
        /// </summary>
        private void IncrementDecrementAmPm() {
            if (AmPmTextBox.Text == "AM") AmPmTextBox.Text = "PM";
            else AmPmTextBox.Text = "AM";
            AmPmTextBox.SelectAll();
        }

        /// <summary>
        /// Expects a 24-hour clock value; 0 to 11 give AM and anything 12 or higher gives PM. A
        /// non-numeric argument makes int.Parse throw to the caller.
        /// </summary>
        private string GetAmOrPm(string clockHour) {
            if (int.Parse(clockHour) < 12) return "AM";
            else return "PM";
        }

        /// <summary>
        /// Body of the clock sender thread. It exits only when _clockThreadUp becomes false, sends
        /// only while _clockTabFocus is true, and while _stopClock is true it waits in 500 ms steps
        /// without sending.
        /// </summary>
        private void ClockSender() {
            Globals.LogTimestamp("DeviceConfiguration->ClockSender() started");
            _stopClock = false;
            string myMac = _physicalAddress;
            string txNumber = _strTns;
            // For CLIENTSOCKET the destination address and transaction number are fixed values
            // rather than the device address and running counter.
            if (Globals.COMM_TYPE == "CLIENTSOCKET") {
                myMac = "FFFFFFFFFFFF";
                txNumber = "00000001";
            }
            // The request text is built once here and reused on every send in both loops below.
            string cmd09Request = "<?xml version=\"1.0\"?><MCAST-MSG><HEADER><MSGTYPE><CMD>09</CMD><FLAG>Q</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>" + myMac + "</PHY></DEST><TNS>" + txNumber + "</TNS><TICKET>000000</TICKET></HEADER><DATA></DATA></MCAST-MSG>";
            // In multicast mode each send advances _intTns and stores its formatted form in
            // _strTns. If COMM_TYPE matches neither branch, the method logs its end and returns at
            // once.
            if (Globals.COMM_TYPE == "MULTICAST") {
                while (_clockThreadUp == true) {
                    if (_clockTabFocus == true) {
                        Globals.SendMessage(cmd09Request);
                        _strTns = Globals.UpdateTns(++_intTns);
                    }
                    Thread.Sleep(900); //Send a query request once every 0.9 seconds
                    while (_stopClock == true) Thread.Sleep(500);
                }
            } else if (Globals.COMM_TYPE == "CLIENTSOCKET") {
                while (_clockThreadUp == true) {
                    // Exceptions from the socket send are swallowed so that one failed send does
                    // not end the sender thread; the loop retries on the next pass.
                    try {
                        if (_clockTabFocus == true) DevCfgGlobals.SendMessage(cmd09Request);
                        Thread.Sleep(900); //Send a query request once every 0.9 seconds
                        while (_stopClock == true) Thread.Sleep(500);
                    } catch { }
                }
            }
            Globals.LogTimestamp("DeviceConfiguration->ClockSender() ended");
        }

        /// <summary>
        /// Device month codes run from "00" to "11", so "00" is January and "09" is October. Any
        /// other code gives an empty string, which GetMonthForLanguage passes through unchanged.
        /// </summary>
        private string GetMonth(string clockMonth) {
            switch (clockMonth) {
                case "00":
                    return "January";
                case "01":
                    return "February";
                case "02":
                    return "March";
                case "03":
                    return "April";
                case "04":
                    return "May";
                case "05":
                    return "June";
                case "06":
                    return "July";
                case "07":
                    return "August";
                case "08":
                    return "September";
                case "09":
                    return "October";
                case "10":
                    return "November";
                case "11":
                    return "December";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Only the exact string "1" counts as in effect; every other value, including null, gives
        /// an empty string.
        /// </summary>
        private string GetDaylightSavings(string isDst) {
            if (isDst == "1") return Globals.LANGUAGE_TABLE[72]; //"DST In Effect"
            else return "";
        }

        /// <summary>
        /// Maps between 1-based table ids and combo box positions, which are listed in reverse.
        /// With N zones the result is N + 1 - tzId, so for N = 5, id 1 gives 5 and id 5 gives 1.
        /// Applying it twice returns the input for 1 to N. Position 0, the placeholder, maps to N +
        /// 1 and -1 maps to N + 2, which are not table keys.
        /// </summary>
        private int TzIdConverter(int tzId) {
            return Math.Abs((tzId - timezonesTable.Count) - 1);
        }

        /// <summary>
        /// Fills timezonesTable, timezonesByVar, the time zone combo box and pcTimezonesTable.
        /// Those must exist before TzIdConverter, SetTimezoneComboBox or the PC sync thread run.
        /// Each line of the time zone file is id|desc|var|dst, and extra fields beyond the fourth
        /// are ignored.
        /// </summary>
        private void GetTimezones() {
            //First timezone is "Please choose one:" in non-English languages (GUI only)
            TimezoneComboBox.Items.Add("\t" + Globals.LANGUAGE_TABLE[130]);
            //Read all timezones into timezones table
            string str;
            string[] words;
            Timezone tz;
            StreamReader file = new StreamReader(DevCfgGlobals.TIMEZONE_LANGUAGE_FILE, Encoding.Default);
            while ((str = file.ReadLine()) != null) {
                words = str.Split(new char[] { '|' });
                tz = new Timezone();
                tz.id = int.Parse(words[0]);
                tz.desc = words[1];
                tz.var = words[2];
                tz.dst = words[3];
                // Each zone is stored twice, once by numeric id and once by its var string, so it
                // can be found either way.
                timezonesTable.Add(int.Parse(words[0]), tz);
                timezonesByVar.Add(words[2], tz);
            }
            //STM-32 receives timezone ID in reverse order.
            int i = timezonesTable.Count;
            for (; i > 0; i--) TimezoneComboBox.Items.Add(TzIdConverter(timezonesTable[i].id) + ".\t" + timezonesTable[i].desc);
            file.Close();
            //Read all PC timezones into "PC timezones" table
            StreamReader pcTimezonesFile = new StreamReader(Globals.INSTALL_PATH + "Timezones\\pcTimezones.txt", Encoding.Default);
            while ((str = pcTimezonesFile.ReadLine()) != null) {
                words = str.Split(new char[] { '|' });
                // Each line of the PC file is number|display name, stored as display name to
                // number. SynchronizeToPcClock looks the PC's local display name up here and
                // passes the number through SetTimezoneComboBox.
                pcTimezonesTable.Add(words[1], int.Parse(words[0]));
            }
            pcTimezonesFile.Close();
        }

        /// <summary>
        /// Writes DevCfgGlobals.clkHour only when the hour is above 12, so "15" becomes "3". Hours
        /// from 0 to 12 leave clkHour as it was, and AM/PM is not touched.
        /// </summary>
        private void ConvertHour(string hour) {
            //Convert to 12-hour format
            int h = int.Parse(hour);
            if (h > 12) DevCfgGlobals.clkHour = (h - 12).ToString();
        }

        /// <summary>
        /// Only "0" and "1" change the label; any other value leaves the previous text in place.
        /// </summary>
        private void UpdateDstLabel(string isDst) {
            if (isDst == "0") DstLabel.Content = Globals.LANGUAGE_TABLE[75]; //"DST NOT In Effect"
            else if (isDst == "1") DstLabel.Content = Globals.LANGUAGE_TABLE[76]; //"DST In Effect"
        }

        /// <summary>
        /// Takes a table id, not a combo position; the conversion to a position happens here.
        /// </summary>
        private void SetTimezoneComboBox(int index) { TimezoneComboBox.SelectedIndex = TzIdConverter(index); }

        private void SetAmPmTextBox(string str) { AmPmTextBox.Text = str; }

        /// <summary>
        /// With Set Clock checked, _updateSetClock becomes false and GreyOutClockTab gets true;
        /// otherwise the opposite values are set.
        /// </summary>
        private void GetSetClockRadioButton_isChecked() {
            if (SetClockRadioButton.IsChecked.GetValueOrDefault() && SetClockRadioButton.IsChecked.HasValue) {
                _updateSetClock = false;
                GreyOutClockTab(true);
            } else {
                _updateSetClock = true;
                GreyOutClockTab(false);
            }
        }

        /// <summary>
        /// Parsing and reformatting strips any leading zero, so "09" is shown as "9". Non-numeric
        /// input throws.
        /// </summary>
        private void SetHourTextBox(string str) { HourTextBox.Text = int.Parse(str).ToString(); }

        private void SetMinuteTextbox(string str) { MinuteTextBox.Text = str; }

        private void SetSecondTextbox(string str) { SecondTextBox.Text = str; }

        private void SetComboBoxCalendar(DateTime dt) {
            ComboBoxCalendar.DisplayDate = dt;
            ComboBoxCalendar.SelectedDate = dt;
        }

        private void SetDateTextBox(string str) { DateTextBlock.Text = str; }

        private void SetCurrentTimeLabel(string str) { CurrentTimeLabel.Content = str; }

        private void SetClockTimezoneLabel(string str) { ClockTimezoneLabel.Content = str; }

        private void SetClockAmPmLabel(string str) { ClockAmPmLabel.Content = str; }

        /// <summary>
        /// English shows "October 18, 2016"; other languages show day, translated month, year. Any
        /// exception while building or setting the text is swallowed, leaving the label unchanged.
        /// </summary>
        private void SetClockDateLabel(string day, string month, string year) {
            try {
                if (Globals.LANGUAGE_SELECTION == "ENGLISH") ClockDateLabel.Content = month + " " + day + ", " + year;
                else {
                    //ex: German: 18 Oktober 2016
                    ClockDateLabel.Content = day + " " + GetMonthForLanguage(month) + " " + year;
                }
            } catch { }
        }

        private void SetClockDaylightSavingsLabel(string str) { ClockDaylightSavingsLabel.Content = str; }

        /// <summary>
        /// Expects the English month names that GetMonth produces and maps them to LANGUAGE_TABLE
        /// entries 91 to 102 in calendar order. Any other string, including an empty one, is
        /// returned unchanged.
        /// </summary>
        private string GetMonthForLanguage(string month) {
            switch (month) {
                case "January": return Globals.LANGUAGE_TABLE[91];
                case "February": return Globals.LANGUAGE_TABLE[92];
                case "March": return Globals.LANGUAGE_TABLE[93];
                case "April": return Globals.LANGUAGE_TABLE[94];
                case "May": return Globals.LANGUAGE_TABLE[95];
                case "June": return Globals.LANGUAGE_TABLE[96];
                case "July": return Globals.LANGUAGE_TABLE[97];
                case "August": return Globals.LANGUAGE_TABLE[98];
                case "September": return Globals.LANGUAGE_TABLE[99];
                case "October": return Globals.LANGUAGE_TABLE[100];
                case "November": return Globals.LANGUAGE_TABLE[101];
                case "December": return Globals.LANGUAGE_TABLE[102];
                default: return month;
            }
        }

        /// <summary>
        /// Runs on every hour-text change, but only while Set Clock is checked. It sets
        /// _dateTimePass back to true before checking, paints the box, and rejects non-digits and
        /// values outside 1 to 12. It enables Ok even when the hour is invalid, so _dateTimePass is
        /// what records whether the entries passed.
        /// </summary>
        private void CheckHourTextBox() {
            if (SetClockRadioButton.IsChecked.GetValueOrDefault() && SetClockRadioButton.IsChecked.HasValue) {
                SolidColorBrush brushWhiteBackground = new SolidColorBrush(Colors.White);
                SolidColorBrush brushBlackForeground = new SolidColorBrush(Colors.Black);
                SolidColorBrush brushRedBackground = new SolidColorBrush(Colors.Red);
                SolidColorBrush brushWhiteForeground = new SolidColorBrush(Colors.White);
                _dateTimePass = true;
                HourTextBox.Background = brushWhiteBackground;
                HourTextBox.Foreground = brushBlackForeground;

                //Check for non-integer value in hour text box. If so, highlight field red
                for (int i = 0; i < HourTextBox.Text.Length; i++) {
                    if (HourTextBox.Text[i] < '0' || HourTextBox.Text[i] > '9') {
                        HourTextBox.Background = brushRedBackground;
                        HourTextBox.Foreground = brushWhiteForeground;
                        //The user will not be allowed to click the Ok button
                        _dateTimePass = false;
                    }
                }
                //Check for out-of-range value in hour text box. If so, highlight field red
                try {
                    if (int.Parse(HourTextBox.Text) < 1 || int.Parse(HourTextBox.Text) > 12) {
                        HourTextBox.Background = brushRedBackground;
                        HourTextBox.Foreground = brushWhiteForeground;
                        //The user will not be allowed to click the Ok button
                        _dateTimePass = false;
                    }
                } catch {
                    HourTextBox.Background= brushRedBackground;
                    HourTextBox.Foreground = brushWhiteForeground;
                    //The user will not be allowed to click the Ok button
                    _dateTimePass = false;
                }
                _dateTimeChanged = true;
                DevCfgOkButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// User has clicked on the Clock tab. Doing so requests the clock.
        /// Clicking on any other tab ends the clock tab activity.
        /// </summary>
        private void ClockTab_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            // Sends the query right away instead of waiting up to 0.9 seconds for the sender loop.
            SenderCMD09Q();
            //Clock data has been requested. New responses will be ignored until sender (TX thread) is explicitly called.
            _updateSetClock = true;
            _dateTimePass = true;
            //Global flags that ensure that TX acts as SENDER ONLY in TX thread
            _clockTabFocus = true;
            _generalTabFocus = false;
            _networkTabFocus = false;
            _serverTabFocus = false;
            _ndeTabFocus = false;
            _stopClock = false;
        }

        private void SetClockRadioButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Unchecking the sync box raises its Unchecked handler, which stops the PC sync thread
            // and reloads the device values before the fields are enabled below.
            SyncClockToPcCheckBox.IsChecked = false;
            //Clock data has been requested. New responses will be ignored until sender (TX thread) is explicitly called.
            _updateSetClock = false;
            CalendarComboBox.IsEnabled = true;
            DateTextBlock.Background = new SolidColorBrush(Colors.White);
            DateTextBlock.Foreground = new SolidColorBrush(Colors.Black);
            //Nothing has been selected in the clock tab yet, so SecMinHourFocus == "NONE"
            _SecMinHourFocus = "NONE";
            TimeColon1of2.Foreground = new SolidColorBrush(Colors.Black);
            TimeColon1of2.Background = new SolidColorBrush(Colors.White);
            TimeColon2of2.Foreground = new SolidColorBrush(Colors.Black);
            TimeColon2of2.Background = new SolidColorBrush(Colors.White);
            DevCfgGlobals.ipAddrDotDisabledBrush = new BrushConverter().ConvertFrom("#F4F4F4") as SolidColorBrush;
            HourTextBox.IsEnabled = true;
            HourTextBox.Foreground = new SolidColorBrush(Colors.Black);
            MinuteTextBox.IsEnabled = true;
            MinuteTextBox.Foreground = new SolidColorBrush(Colors.Black);
            SecondTextBox.IsEnabled = true;
            SecondTextBox.Foreground = new SolidColorBrush(Colors.Black);
            AmPmTextBox.IsEnabled = true;
            AmPmTextBox.Foreground = new SolidColorBrush(Colors.Black);
            TimeUpButton.IsEnabled = true;
            TimeDownButton.IsEnabled = true;
            TimezoneComboBox.IsEnabled = true;
            SyncClockToPcCheckBox.IsEnabled = true;
        }

        private void TimezoneComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            TimezoneComboBox.Background = new SolidColorBrush(Colors.Transparent);
            // _initialClock suppresses the change flag while the box is first filled with the
            // device value, so only the user's own selection marks the time zone as changed.
            if (!_initialClock) _timezoneChanged = true;
            //Update the daylight savings label
            try { UpdateDstLabel(timezonesTable[TzIdConverter(TimezoneComboBox.SelectedIndex)].dst); } catch { }
            if (SetClockRadioButton.IsChecked.GetValueOrDefault() && SetClockRadioButton.IsChecked.HasValue) DevCfgOkButton.IsEnabled = true;
        }

        private void ComboBoxCalendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // Shows the date as month / day / year with no zero padding, for example "3 / 7 /
            // 2024".
            DateTime dt = ComboBoxCalendar.SelectedDate.Value;
            SetComboBoxCalendar(dt);
            DateTextBlock.Text = dt.Month.ToString() + " / " + dt.Day.ToString() + " / " + dt.Year.ToString();
            if (SetClockRadioButton.IsChecked.GetValueOrDefault() && SetClockRadioButton.IsChecked.HasValue) {
                // These new-date values store the month as 1 to 12, unlike the device's clkMon,
                // which is 0-based.
                DevCfgGlobals.newYear = dt.Year.ToString();
                DevCfgGlobals.newMon = dt.Month.ToString();
                DevCfgGlobals.newMday = dt.Day.ToString();
                _dateTimeChanged = true;
                DevCfgOkButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Each GotKeyboardFocus handler records which field the up/down buttons will act on and
        /// selects its text so typing replaces it.
        /// </summary>
        private void HourTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            _SecMinHourFocus = "HOUR";
            HourTextBox.SelectAll();
        }

        private void HourTextBox_TextChanged(object sender, TextChangedEventArgs e) { CheckHourTextBox(); }

        private void MinuteTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            _SecMinHourFocus = "MIN";
            MinuteTextBox.SelectAll();
        }

        private void MinuteTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (SetClockRadioButton.IsChecked.GetValueOrDefault() && SetClockRadioButton.IsChecked.HasValue) {
                CheckMinSecTextBox(MinuteTextBox);
                _dateTimeChanged = true;
                DevCfgOkButton.IsEnabled = true;
            }
        }

        private void SecondTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            _SecMinHourFocus = "SEC";
            SecondTextBox.SelectAll();
        }

        /// <summary>
        /// The minute and second boxes share CheckMinSecTextBox for validation; like the hour box,
        /// Ok is enabled even when the value fails.
        /// </summary>
        private void SecondTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (SetClockRadioButton.IsChecked.GetValueOrDefault() && SetClockRadioButton.IsChecked.HasValue) {
                CheckMinSecTextBox(SecondTextBox);
                _dateTimeChanged = true;
                DevCfgOkButton.IsEnabled = true;
            }
        }

        private void AmPmTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            _SecMinHourFocus = "AMPM";
            AmPmTextBox.SelectAll();
        }

        /// <summary>
        /// Only exact uppercase "AM" or "PM" is accepted. Unlike CheckHourTextBox, this never sets
        /// _dateTimePass back to true.
        /// </summary>
        private void AmPmTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (SetClockRadioButton.IsChecked.GetValueOrDefault() && SetClockRadioButton.IsChecked.HasValue) {
                SolidColorBrush brushWhiteBackground = new SolidColorBrush(Colors.White);
                SolidColorBrush brushBlackForeground = new SolidColorBrush(Colors.Black);
                SolidColorBrush brushRedBackground = new SolidColorBrush(Colors.Red);
                SolidColorBrush brushWhiteForeground = new SolidColorBrush(Colors.White);
                //Check for invalid "AM"/"PM" in text box. If so, highlight field red
                if (AmPmTextBox.Text == "AM" || AmPmTextBox.Text == "PM") {
                    AmPmTextBox.Background = brushWhiteBackground;
                    AmPmTextBox.Foreground = brushBlackForeground;
                } else {
                    AmPmTextBox.Background = brushRedBackground;
                    AmPmTextBox.Foreground = brushWhiteForeground;
                    //The user will not be allowed to click the Ok button
                    _dateTimePass = false;
                }
                _dateTimeChanged = true;
                DevCfgOkButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// The value comes from the GotKeyboardFocus handlers, or "NONE" after the Set Clock radio
        /// button is clicked. Any value other than the five listed does nothing.
        /// </summary>
        private void TimeUpButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            switch (_SecMinHourFocus) {
                case "AMPM": IncrementDecrementAmPm(); break;
                case "SEC": IncrementSec(); break;
                case "MIN": IncrementMin(); break;
                case "HOUR": IncrementHour(); break;
                //Increment hour is default
                case "NONE": IncrementHour(); break;
                default: break;
            }
        }

        private void TimeDownButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            switch (_SecMinHourFocus) {
                case "AMPM": IncrementDecrementAmPm(); break;
                case "SEC": DecrementSec(); break;
                case "MIN": DecrementMin(); break;
                case "HOUR": DecrementHour(); break;
                //Decrement hour is default
                case "NONE": DecrementHour(); break;
                default: break;
            }
        }

        /// <summary>
        /// _stopPcClock is cleared before the thread starts, because a true value left from the
        /// last uncheck would end the loop at once. As a background thread, it does not keep the
        /// process running after the window's foreground threads end.
        /// </summary>
        private void SyncClockToPcCheckBox_Checked(object sender, RoutedEventArgs e) {
            _stopPcClock = false;
            TimeColon1of2.Background = new BrushConverter().ConvertFrom("#F4F4F4") as SolidColorBrush;
            TimeColon2of2.Background = new BrushConverter().ConvertFrom("#F4F4F4") as SolidColorBrush;
            Thread syncClockToPcThread = new Thread(SynchronizeToPcClock);
            syncClockToPcThread.IsBackground = true;
            syncClockToPcThread.Start();
            DateTimeTz_IsEnabled(false);
        }

        /// <summary>
        /// Stops the sync thread and puts back the clock values last received from the device. The
        /// month is stored 0-based and the year as years since 1900, so clkMon "09" and clkYear
        /// "116" give October 2016. Non-numeric or out-of-range values throw from int.Parse or the
        /// DateTime constructor.
        /// </summary>
        private void SyncClockToPcCheckBox_Unchecked(object sender, RoutedEventArgs e) {
            _stopPcClock = true;
            TimeColon1of2.Background = new SolidColorBrush(Colors.White);
            TimeColon2of2.Background = new SolidColorBrush(Colors.White);
            int day = int.Parse(DevCfgGlobals.clkMday);
            int month = int.Parse(DevCfgGlobals.clkMon) + 1;
            int year = int.Parse(DevCfgGlobals.clkYear) + 1900;
            DateTime dt = new DateTime(year, month, day);
            DateTextBlock.Text = month.ToString() + " / " + day.ToString() + " / " + year.ToString();
            SetComboBoxCalendar(dt);
            HourTextBox.Text = DevCfgGlobals.clkHour;
            MinuteTextBox.Text = DevCfgGlobals.clkMin;
            SecondTextBox.Text = DevCfgGlobals.clkSec;
            // clkHour is already in 12-hour form; CMD_09_R derived AM/PM from the device's 24-hour time
            AmPmTextBox.Text = DevCfgGlobals.clkAmPm;
            // clkTzId is a table id and is converted to a combo position here, just as
            // SetTimezoneComboBox does.
            TimezoneComboBox.SelectedIndex = TzIdConverter(int.Parse(DevCfgGlobals.clkTzId));
            DateTimeTz_IsEnabled(true);
        }

        private void HourTextBox_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e) { HourTextBox.SelectAll(); }

        private void MinuteTextBox_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e) { MinuteTextBox.SelectAll(); }

        private void SecondTextBox_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e) { SecondTextBox.SelectAll(); }

        private void AmPmTextBox_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e) { AmPmTextBox.SelectAll(); }

        private void SetMethod1PcIpaddrCheckBox(bool b) {
            Method1PcIpaddrCheckBox.IsChecked = b;
        }

        private void EnableServerTab() { ServerTab.Visibility = Visibility.Visible; }
        /// <summary>
        /// Collapsed removes the tab from layout entirely, while Visible restores it.
        /// </summary>
        private void DisableServerTab() { ServerTab.Visibility = Visibility.Collapsed; }
    }
}
