/*
 * Backs a data-extraction panel that holds an editable start and end date range and a skip step,
 * and turns button actions into DataExtractionSetting objects passed to a callback. Ini must run
 * first, because it supplies the device view model used for register reads and writes and the
 * callback that each extract or clear action calls. PrepareExtraction opens the device's extract
 * window to its full range, triggers a request, then reads the window registers back into the date
 * properties through IniRange. Each setting it builds copies the current StartDateTime,
 * EndDateTime and SkipValue.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace Peldenor.Configuration.SmartSensor
{
    public class SmartSensorExtractViewModel : DataExtractViewModel
    {
        /// <summary>
        /// Largest UInt32 value, written as the end of the extract window so the window spans every
        /// possible time value.
        /// </summary>
        private const uint maxTime = 0xFFFFFFFF;
        private DateTime _startDateTime = DateTime.Now;
        private DateTime _endDateTime = DateTime.Now;
        private Int32 _skipValue = 10;
        private Action<DataExtractionSetting> DataExtract;

        public DateTime StartDateTime
        {
            get 
            { 
                return _startDateTime; 
            }
            set 
            { 
                SetProperty(ref _startDateTime, value); 
            }
        }

        public DateTime EndDateTime
        {
            get 
            { 
                return _endDateTime; 
            }
            set 
            { 
                SetProperty(ref _endDateTime, value); 
            }
        }


        public Int32 SkipValue
        {
            get
            {
                return _skipValue;
            }
            set
            {
                SetProperty(ref _skipValue, value);
            }
        }

        public void Ini(UInt32 startTime, UInt32 endTime, DeviceViewModel dvm, Action<DataExtractionSetting> dataExtract)
        {
            ShowExtractOptions = false;

            IniRange(startTime, endTime);

            DeviceViewModel = dvm;

            DataExtract = dataExtract;
        }

        internal void IniRange(UInt32 startTime, UInt32 endTime)
        {
            // The mask clears the top bit before conversion, so 0x80000010 becomes 0x00000010. The
            // converter's string is then parsed by DateTime.Parse, which throws FormatException on
            // text it cannot parse.
            StartDateTime = DateTime.Parse(SSUtil.ConvertValueToDateTime((startTime & 0x7FFFFFFF)));

            EndDateTime = DateTime.Parse(SSUtil.ConvertValueToDateTime((endTime & 0x7FFFFFFF)));
        }

        public override void PrepareExtraction()
        {
            // Start 0 and end maxTime are written before TRIGGER_REQUESTS is set to 1, and the
            // read-back afterwards loads whatever range the device then reports.
            DeviceViewModel.Proxy.Write(SS_Modbus_Register.EXTRACT_START_TIME, 0);
            DeviceViewModel.Proxy.Write(SS_Modbus_Register.EXTRACT_END_TIME, maxTime);
            DeviceViewModel.Proxy.Write(SS_Modbus_Register.TRIGGER_REQUESTS, (UInt16)1);

            GetCurrentExtractTime();
        }

        public void GetCurrentExtractTime()
        {
            UInt32 startTime = 0;
            UInt32 endTime = 0;

            DeviceViewModel.Proxy.Read(SS_Modbus_Register.EXTRACT_START_TIME, out startTime);

            DeviceViewModel.Proxy.Read(SS_Modbus_Register.EXTRACT_END_TIME, out endTime);

            IniRange(startTime, endTime);
        }

        public void ExtractCancel()
        {
            ShowExtractOptions = false;
        }

        public void ClearAllData()
        {
            if (DeviceViewModel.IsDeviceLocked)
            {
                return;
            }

            // The default button is No, so only an explicit Yes sends a ClearAll setting.
            if (System.Windows.MessageBox.Show("Are you sure to delete all log data?", "Stop", MessageBoxButton.YesNo, MessageBoxImage.Hand, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                DataExtract(new DataExtractionSetting() { Type = DataExtractType.ClearAll , StartDateTime = StartDateTime, EndDateTime = EndDateTime, Step = SkipValue});
            }
        }

        public void ExtractAll()
        {
            if (DeviceViewModel.IsDeviceLocked)
            {
                return;
            }
            DataExtract(new DataExtractionSetting() { Type = DataExtractType.ExtractAll, StartDateTime = StartDateTime, EndDateTime = EndDateTime, Step = SkipValue });
        }

        public void ExtractRange()
        {
            // Equal start and end pass this check. Only a start later than the end is rejected,
            // with a message and no setting sent.
            if (StartDateTime > EndDateTime)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Start Date Time should not be greater than End Date Time");
                return;
            }

            DataExtract(new DataExtractionSetting() { Type = DataExtractType.ExtractRange, StartDateTime = StartDateTime, EndDateTime = EndDateTime, Step = SkipValue});
        }
    }
}
