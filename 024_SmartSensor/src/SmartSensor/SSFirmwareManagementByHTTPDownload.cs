/*
 * Flashes a firmware image in Intel HEX text form into a SmartSensor device or its connection
 * interface over the DeviceViewModel's Modbus proxy. UpdateDevice or RemoteUpdateDevice opens a
 * reader on the file or stream, pauses device data refresh, and passes the reader under a lock to
 * ReadHexStream. ReadHexStream checks each record's checksum and treats the first record as a
 * header for VerifyFile. It then calls EnableWriteAccess to put the target into boot mode and
 * sends each data record through WriteRecord. Every record advances a running CRC in _expectedCRC,
 * which is written to the bootstrap registers at the end before a reset command and a wait for the
 * device to come back.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// A SmartSense firmware management for uploading a firmware file to the sensor. 
    /// </summary>
    public class SmartSensorFirmwareManagement
    {
        /// <summary>
        /// Retry limit for bootstrap writes; each loop runs while its counter is at most this
        /// value, so a failing write is retried up to 11 more times after the first attempt.
        /// </summary>
        const int tryCount = 10;
        public Stream FirmwareStream { get; set; }   //Stream of Firmware file

        public string FirmwarePath { get; set; }     //Local File Path of Firmware file
        public string FirmwareVersion { get; set; }
        public string CurrentVersion { get; set; }
        public string StatusContent { get; set; }

        /// <summary>
        /// Set to true by both constructors and cleared by ReadHexStream only once
        /// EnableWriteAccess has succeeded on the first record.
        /// </summary>
        public bool InvalidAndEnabling { get; set; }

        /// <summary>
        /// Largest number of data bytes a HEX record may carry here; it sizes the parse buffer and
        /// caps WriteRecord.
        /// </summary>
        private const int _recordSize = 32;

        /// <summary>
        /// Interface registers given as raw numbers cast into the enum; they are read or written
        /// only on the ConnectionInterface paths.
        /// </summary>
        private const SS_Interface_Registers InterfaceSerialNumberRegister = (SS_Interface_Registers)0xEFE8;
        private const SS_Interface_Registers InterfaceFirmwareVersionRegister = (SS_Interface_Registers)0xEFEC;
        private const SS_Interface_Registers InterfaceHardwareTypeRegister = (SS_Interface_Registers)0xEFF0;
        private const SS_Interface_Registers InterfaceControlRegister = (SS_Interface_Registers)0xEFF1;

        private DeviceViewModel _dvm;

        /// <summary>
        /// Running CRC over all written record bytes; each constructor seeds it to 0xFFFF and
        /// WriteRecord advances it through CalculateCRC.
        /// </summary>
        private ushort _expectedCRC;

        /// <summary>
        /// Lock object that keeps two updates on the same instance from parsing and writing at the
        /// same time.
        /// </summary>
        private object fwObj = new object();
        
        /// <summary>
        /// Chooses between the interface register set and the device's own registers in VerifyFile,
        /// EnableWriteAccess and the final reset poll.
        /// </summary>
        private SmartDeviceType _deviceType = SmartDeviceType.General;

        /// <summary>
        /// Sets up an update from a file on disk; passing true for interfaceUpdate targets the
        /// connection interface instead of the sensor.
        /// </summary>
        public SmartSensorFirmwareManagement(DeviceViewModel dvm, string filePath, bool interfaceUpdate)
        {
            this._dvm = dvm;
            FirmwarePath = filePath;
            _expectedCRC = 0xffff;
            InvalidAndEnabling = true;
            if (interfaceUpdate)
            {
                _deviceType = SmartDeviceType.ConnectionInterface;
            }
        }

        /// <summary>
        /// Sets up an update from an already open stream; FirmwarePath is set to empty, so the
        /// path-based model checks in VerifyFile see no "005" or "010" in it.
        /// </summary>
        public SmartSensorFirmwareManagement(DeviceViewModel dvm, Stream stream, bool interfaceUpdate)
        {
            this._dvm = dvm;
            FirmwareStream = stream;
            FirmwarePath = string.Empty;
            _expectedCRC = 0xffff;
            InvalidAndEnabling = true;
            if (interfaceUpdate)
            {
                _deviceType = SmartDeviceType.ConnectionInterface;
            }
        }

        /// <summary>
        /// Returns false without touching the device when neither a path nor a stream is set;
        /// otherwise returns the result of ReadHexStream, or false after logging any exception.
        /// </summary>
        public async Task<bool> UpdateDevice()
        {
            if (string.IsNullOrEmpty(FirmwarePath) && FirmwareStream == null)
            {
                return false;
            }

            try
            {
                this.FirmwareVersion = string.Empty;
                this.CurrentVersion = string.Empty;
                this.StatusContent = string.Empty;
                _dvm.Proxy.Encoder.ForceMultiWordWrite = true; // Make sure only one word per write request
                // Stops the periodic data refresh so its reads don't interleave with the bootstrap
                // register traffic; the finally block turns it back on.
                GlobalSettings.Instance.DeviceRefreshDataPause = true;
                // A non-empty path is used even if a stream was also supplied.
                if (!string.IsNullOrEmpty(FirmwarePath))
                {
                    using (StreamReader reader = new StreamReader(FirmwarePath))
                    {
                        return ReadFirmwareStream(reader);
                    }
                }
                else if (FirmwareStream != null)
                {
                    // Disposing the StreamReader also disposes FirmwareStream, so the same stream
                    // can't feed a second update.
                    using (StreamReader reader = new StreamReader(FirmwareStream))
                    {
                        return ReadFirmwareStream(reader);
                    }
                }
            }
            catch (IOException ex)
            {
                _dvm.UILogger.LogError("UpdateDevice", ex.Message + "\r\n" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, such as a malformed hex field or a too-short line,
                // arrive here and turn into a false result.
                _dvm.UILogger.LogError("UpdateDevice", ex.Message + "\r\n" + ex.StackTrace);
            }
            finally
            {
                // Runs on every exit path, including the early returns inside the using blocks, so
                // the encoder and refresh flags are restored after each attempt.
                _dvm.Proxy.Encoder.ForceMultiWordWrite = false;
                GlobalSettings.Instance.DeviceRefreshDataPause = false;
            }
            return false;
        }

        /// <summary>
        /// Runs ReadHexStream under fwObj and returns its result.
        /// </summary>
        private bool ReadFirmwareStream(StreamReader reader)
        {
            bool bld = false;
            lock (fwObj)
            {
                // C# doesn't allow await inside a lock statement, so the task is waited on
                // synchronously here.
                bld = ReadHexStream(reader).GetAwaiter().GetResult();

            }
            return bld;
        }
        /// <summary>
        /// Stream-only variant of UpdateDevice; an instance built from a file path has no
        /// FirmwareStream and returns false at once.
        /// </summary>
        public async Task<bool> RemoteUpdateDevice()
        {
            bool result = false;
            if (FirmwareStream == null)
            {
                return result;
            }
            try
            {
                this.FirmwareVersion = string.Empty;
                this.CurrentVersion = string.Empty;
                this.StatusContent = string.Empty;
                _dvm.Proxy.Encoder.ForceMultiWordWrite = true; // Make sure only one word per write request               
                GlobalSettings.Instance.DeviceRefreshDataPause = true;
                // Disposing this reader also disposes FirmwareStream.
                using (StreamReader reader = new StreamReader(FirmwareStream))
                {
                    lock (fwObj)
                    {
                        result = ReadHexStream(reader).GetAwaiter().GetResult();
                    }
                    return result;
                }
            }
            catch (IOException ex)
            {
                _dvm.UILogger.LogError("UpdateDevice", ex.Message + "\r\n" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                _dvm.UILogger.LogError("UpdateDevice", ex.Message + "\r\n" + ex.StackTrace);
            }
            finally
            {
                _dvm.Proxy.Encoder.ForceMultiWordWrite = false;
                GlobalSettings.Instance.DeviceRefreshDataPause = false;
            }
            return result;
        }


        /// <summary>
        /// Parses the HEX text one line at a time and checks each checksum. On the first record it
        /// verifies the header and enables write access, then writes each data record in file
        /// order. After the last data record it finalises the CRC and resets the target. Every
        /// failure sets the progress to Int32.MaxValue and returns false.
        /// </summary>
        private async Task<bool> ReadHexStream(StreamReader stream)
        {
            string current = string.Empty;
            string sub = string.Empty;
            int index = 0;
            UInt16 addressLowerWord = 0;
            int status = 0, count = 0, record_length = 0, record_type = 0, line = 0;
            bool error = false;

            // One buffer is reused for every line; each record overwrites only its first
            // record_length bytes.
            byte[] record_data = new byte[_recordSize];
            _dvm.UILogger.LogInformation("Start firmware upgrading...", string.Empty);
            _dvm.ProgressStatus.Progress = 0;
            _dvm.ProgressStatus.DateTime = DateTime.Now;
            // ReadLine returns null at end of stream, and an empty line also ends the loop, so a
            // blank line ends parsing as if the file had ended.
            while (!string.IsNullOrEmpty((current = stream.ReadLine())))
            {
                status = 0;
                // Each record must begin with the ':' start code; any other line stops the loop
                // with the error flag set.
                if (current.StartsWith(":") == false)
                {
                    System.Windows.MessageBox.Show("Firmware update failed: Invalid file format - " + current, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    _dvm.ProgressStatus.Progress = Int32.MaxValue;
                    error = true;
                    break;
                }
                line++;
                index = 1;
                // Fields are read at fixed offsets after the colon: two hex digits of length, four
                // of address, two of type, then two per data byte and two of checksum.
                sub = current.Substring(index, 2);
                record_length = Int32.Parse(sub, System.Globalization.NumberStyles.HexNumber);
                // The checksum is built by subtracting every byte from zero, so its low byte is
                // the two's complement of the byte sum; for ":0300300002337A1E" the sum is 0xE2,
                // and 0 - 0xE2 masked with 0xFF gives 0x1E.
                status -= record_length;         //update check-sum

                index += 2;
                sub = current.Substring(index, 4);
                // Only the 16-bit address field of the record is kept, and it is passed unchanged
                // to WriteRecord.
                addressLowerWord = UInt16.Parse(sub, System.Globalization.NumberStyles.HexNumber);
                status = (status - ((addressLowerWord >> 8) & 0xff) - (addressLowerWord & 0xff));   //update check-sum

                index += 4;
                sub = current.Substring(index, 2);
                record_type = Int32.Parse(sub, System.Globalization.NumberStyles.HexNumber);
                status -= record_type;           //update check-sum

                // A record longer than 32 bytes runs past record_data and throws
                // IndexOutOfRangeException, which the callers' catch blocks log.
                for (count = 0; count < record_length; count++)
                {
                    index += 2;
                    sub = current.Substring(index, 2);
                    record_data[count] = Byte.Parse(sub, System.Globalization.NumberStyles.HexNumber);
                    status -= record_data[count];    //update check-sum
                }
                index += 2;
                sub = current.Substring(index, 2);
                // The computed checksum is formatted as two uppercase hex digits and compared as
                // text with the file's digits, so a lowercase checksum in the file doesn't match.
                int tempStatus = (status & 0xFF);
                string check = tempStatus.ToString("X2");

                if (sub.Equals(check) == false)
                {
                    System.Windows.MessageBox.Show(string.Format("Firmware update failed: Invalid Checksum - {0}", status), "Error", System.Windows.MessageBoxButton.OK,
                                                   System.Windows.MessageBoxImage.Error);
                    stream.Close();
                    _dvm.ProgressStatus.Progress = Int32.MaxValue;
                    return false;
                }

                // The first record is the file header; it must pass VerifyFile, and the target
                // must accept boot mode, before any record is written.
                if (line == 1)
                {
                    if (VerifyFile(record_data, (ushort)count) != Modbus_Status.OK)
                    {
                        stream.Close();
                        StatusContent = "Invalid File\r\n" + StatusContent;
                        _dvm.UILogger.LogInformation("ReadHexStream", "Invalid File");
                        _dvm.ProgressStatus.Progress = Int32.MaxValue;
                        return false;
                    }
                    else
                    {
                        StatusContent = "Firmware File Verified - OK\r\n" + StatusContent;
                        _dvm.UILogger.LogInformation("ReadHexStream", "VerifyFile - OK");
                    }

                    // Blocks on the async EnableWriteAccess, which includes its short delays.
                    if (EnableWriteAccess().Result != Modbus_Status.OK)
                    {
                        stream.Close();
                        StatusContent = "No Access\r\n" + StatusContent;
                        _dvm.ProgressStatus.Progress = Int32.MaxValue;
                        return false;
                    }
                    else
                    {
                        InvalidAndEnabling = false;
                        StatusContent = "Firmware Write Enabled - OK\r\n" + StatusContent;
                        _dvm.UILogger.LogInformation("ReadHexStream", "EnableWriteAccess - OK");
                    }
                }

                // Only type 0 (data) records are written; the first record of any other type ends
                // the loop, and the finalise step follows.
                if (record_type != 0)
                {
                    break;
                }

                if (_dvm.ProgressStatus.Progress > 0)
                {
                    _dvm.ProgressStatus.Progress = 1;     
                }

                // After each record is written, the progress counter advances and the timeout
                // check runs; a failed write stops the loop with an error.
                if (WriteRecord(addressLowerWord, record_data, (ushort)count) != Modbus_Status.OK)
                {
                    error = true;
                    StatusContent = "Firmware Write Record - Failed";
                    break;
                }
                _dvm.ProgressStatus.Progress++;            
                // A true result from the timeout check is handled like a failed write.
                if (_dvm.ProgressStatus.UpdateStatusCheckTimeout(line, 90))
                {
                    // ugly way to stop the progressbar
                    _dvm.ProgressStatus.Progress = Int32.MaxValue;
                    error = true;
                    break;
                }
            }
            // From here on, the stream is closed and the loop has ended, either at the last data
            // record or on an error.
            stream.Close();
            if (error)
            {
                System.Windows.MessageBox.Show("Firmware update failed", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // ugly way to stop the progressbar
                _dvm.UILogger.LogError("ReadHexStream", this.StatusContent ?? "");
                _dvm.ProgressStatus.Progress = Int32.MaxValue;
                return false;
            }

            // Sends the accumulated CRC of every written record to the bootstrap ADDRESS register.
            status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.ADDRESS, _expectedCRC, 0);
            if (status != (int)Modbus_Status.OK)
            {
                error = true;
            }
            // This control value is written, and then the control register is read back into the
            // same variable.
            UInt16 crc = 0x0800;
            status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.CONTROL_LENGTH, crc, 0);
            if (status != (int)Modbus_Status.OK)
            {
                error = true;
            }
            status = _dvm.Proxy.Read<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.CONTROL_LENGTH, out crc, 0, 0);
            if (status != (int)Modbus_Status.OK)
            {
                error = true;
            }
            // (crc >> 8) & 0x40 tests bit 14 of the read-back word; for example, a read of 0x4800
            // has that bit set and counts as a failure.
            if (error || ((crc >> 8) & 0x40) != 0)
            {
                System.Windows.MessageBox.Show("Firmware update failed: Expected CRC - 0x" + _expectedCRC.ToString("x4"), "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // ugly way to stop the progressbar
                _dvm.ProgressStatus.Progress = Int32.MaxValue;
                return false;
            }
            // Sends the value that CheckBootStrapAddressStatus also writes after the comment
            // Reset, and which the retry log names as the reset command; the first attempt is
            // followed by a 2 s wait before any retry.
            crc = 0x1000;
            status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.CONTROL_LENGTH, crc, 0);
            await Task.Delay(2000);
            int dt = 0;
            // Retries up to 11 more times with no delay between attempts, logging each one.
            while (status != (int)Modbus_Status.OK && dt <= tryCount)
            {
                status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.CONTROL_LENGTH, crc, 0);
                dt++;
                _dvm.UILogger.LogInformation(string.Format("{0} - Attempt #{1} to write {2}:", "ReadHexStream", dt, BootStrap_Control.RESET_CMD), string.Format("{0}", crc));
            }
            // For a sensor target, this write's result alone decides success, because the poll
            // below never sets the error flag.
            if (status != (int)Modbus_Status.OK)
            {
                error = true;
            }
            // Polls up to 50 times at 200 ms, about 10 s in all, for the target to come back after
            // the reset.
            for (count = 0; count < 50; count++)
            {
                await Task.Delay(200);
                if (_deviceType == SmartDeviceType.ConnectionInterface)
                {
                    // For the interface, the first successful write of the control word with
                    // 0x1000 set clears the error flag and ends the poll.
                    status = _dvm.Proxy.Read<SS_Interface_Registers, UInt16>(InterfaceControlRegister, out crc, (ushort)0, 0);
                    crc |= (UInt16)0x1000;
                    status = _dvm.Proxy.Write<SS_Interface_Registers, UInt16>(InterfaceControlRegister, crc, 0);
                    if (status == (int)Modbus_Status.OK)
                    {
                        error = false;
                        //reset device
                        status = _dvm.Proxy.Write<SS_Modbus_Register, UInt32>(SS_Modbus_Register.DEVICE_ID, 0xffffffff, (ushort)0);
                        break;
                    }
                }
                else
                {
                    // For a sensor, the poll ends once SYSTEM_STATUS reads successfully with bit
                    // 0x2000 set; running out of attempts leaves the result unchanged.
                    status = _dvm.Proxy.Read<SS_Modbus_Register, UInt16>(SS_Modbus_Register.SYSTEM_STATUS, out crc, (ushort)0, (ushort)0);
                }
                if (status == (int)Modbus_Status.OK && (crc & 0x2000) != 0)
                {
                    break;
                }
            }
            // New status lines are put in front of StatusContent, so the most recent outcome is at
            // the top.
            if (error)
            {
                StatusContent = "UPGRADE FAILED\r\n" + StatusContent;
                _dvm.UILogger.LogInformation("ReadHexStream", "Firmware upgrade failed");
                System.Windows.MessageBox.Show("Firmware upgrade failed.", "Stop", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            else
            {
                StatusContent = "UPGRADE PASSED\r\n" + StatusContent;
                _dvm.UILogger.LogInformation("ReadHexStream", "Firmware upgrade passed");
                System.Windows.MessageBox.Show("Firmware upgrade is successfully finished.\r\nProceed to factory reset...", "Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                _dvm.ProgressStatus.Progress = Int32.MaxValue;
                return true;
            }
        }
        /// <summary>
        /// Checks the header record against the connected hardware and asks the user whether to go
        /// on when the hardware or version doesn't match. Returns OK to continue and
        /// ILLEGAL_DATA_VALUE to stop.
        /// </summary>
        private Modbus_Status VerifyFile(byte[] data, int length)
        {
            UInt16 base_hardware_type, prev_inv_hw_type, inv_hw_type;
            UInt32 file_format_version, device_version;
            UInt16 tmp_value;
            byte[] tmp_data = new byte[_recordSize];

            // The header is accepted only with 8, 16 or 32 data bytes; the fields below use the
            // first 8 bytes.
            switch (length)
            {
                case 8:
                case 16:
                case 32:
                    // Multi-byte header fields are little-endian; bytes 0x23, 0x01 give hardware
                    // type 0x0123.
                    base_hardware_type = (UInt16)data[1];
                    base_hardware_type = (UInt16)((base_hardware_type << 8) + data[0]);
                    inv_hw_type = (UInt16)data[3];
                    inv_hw_type = (UInt16)((inv_hw_type << 8) + data[2]);

                    // Bytes 4 to 7 make the file's 32-bit version, with byte 4 as the least
                    // significant.
                    file_format_version = data[7];
                    file_format_version = ((file_format_version << 8) + data[6]);
                    file_format_version = ((file_format_version << 8) + data[5]);
                    file_format_version = ((file_format_version << 8) + data[4]);
                    // The second word must be the bitwise complement of the first: 0x0123 paired
                    // with 0xFEDC sums to exactly 0xFFFF.
                    if ((base_hardware_type + inv_hw_type) != 0xffff)
                    {
                        System.Windows.MessageBox.Show(string.Format("Firmware update failed: Invalid file header - {0}", base_hardware_type + inv_hw_type));
                        return Modbus_Status.ILLEGAL_DATA_VALUE;
                    }

                    // Read results on this path are not checked, so each value is whatever the
                    // proxy puts into the out variable.
                    if (_deviceType == SmartDeviceType.ConnectionInterface)
                    {
                        _dvm.Proxy.Read<SS_Interface_Registers, UInt16>(InterfaceHardwareTypeRegister, out prev_inv_hw_type, 0, 0);
                        _dvm.Proxy.Read<SS_Interface_Registers, UInt32>(InterfaceFirmwareVersionRegister, out device_version, 0, 0);
                    }
                    else
                    {
                        // A successful read of DEVICE_NAME takes the normal register path; a
                        // failed read falls through to asking the bootstrap layer.
                        if (_dvm.Proxy.Read<SS_Modbus_Register, Byte[]>(SS_Modbus_Register.DEVICE_NAME, out tmp_data, 16, 0) == (int)Modbus_Status.OK)
                        {
                            _dvm.Proxy.Read<SS_Modbus_Register, UInt16>(SS_Modbus_Register.BASE_HARDWARE_TYPE, out prev_inv_hw_type, (ushort)0, (ushort)0);
                            _dvm.Proxy.Read<SS_Modbus_Register, UInt32>(SS_Modbus_Register.FIRMWARE_VERSION, out device_version, 0, 0);
                        }
                        else    //check base hardware type from bootstrap layer
                        {
                            // Writing 0x0400 to CONTROL_LENGTH comes before reading the DATA
                            // register, whose first four bytes must be a hardware type followed by
                            // its complement.
                            tmp_value = 0x0400;
                            if (_dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.CONTROL_LENGTH, tmp_value, (ushort)0) != (int)Modbus_Status.OK)
                            {
                                System.Windows.MessageBox.Show("Firmware update failed: BootStrap Read command error");
                                return Modbus_Status.ILLEGAL_DATA_VALUE;
                            }
                            if (_dvm.Proxy.Read<SS_Modbus_BootStrap_Registers, Byte[]>(SS_Modbus_BootStrap_Registers.DATA, out tmp_data, (ushort)0, (ushort)0) != (int)Modbus_Status.OK)
                            {
                                System.Windows.MessageBox.Show("Firmware update failed: BootStrap DATA error");
                                return Modbus_Status.ILLEGAL_DATA_VALUE;
                            }
                            // Each byte must XOR with its partner to 0xFF; for example, 0x23 pairs
                            // with 0xDC.
                            if ((tmp_data[0] ^ tmp_data[2]) != 0xFF || (tmp_data[1] ^ tmp_data[3]) != 0xFF)
                            {
                                System.Windows.MessageBox.Show(string.Format("Firmware update failed: Invalid device Info - {0}, {1}", tmp_data[0] ^ tmp_data[2], tmp_data[1] ^ tmp_data[3]));
                                return Modbus_Status.ILLEGAL_DATA_VALUE;
                            }
                            prev_inv_hw_type = tmp_data[1];
                            prev_inv_hw_type = (UInt16)((prev_inv_hw_type << 8) + tmp_data[0]);

                            // On this path the device version is taken from the file header
                            // itself, so the version comparison below finds them equal and doesn't
                            // prompt.
                            device_version = data[7];
                            device_version = ((device_version << 8) + data[6]);
                            device_version = ((device_version << 8) + data[5]);
                            device_version = ((device_version << 8) + data[4]);
                        }
                    }
                    
                    // The user is asked when the device's hardware type differs from the file's
                    // and the file also fails the model check; choosing No stops the update.
                    if (base_hardware_type != prev_inv_hw_type && !this.IsFirmwareMatchedActualDeviceByModel(base_hardware_type))
                    {
                        if (System.Windows.MessageBox.Show("Warning: Hardware mismatch. Are you sure to continue the device firmware update?", "Hardware mismatch warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Error, 
                        System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                        {
                            return Modbus_Status.ILLEGAL_DATA_VALUE;
                        }                        
                    }
                    // This prompt depends only on the model check, so a file that fails that check
                    // can bring up the same question twice.
                    if (!this.IsFirmwareMatchedActualDeviceByModel(base_hardware_type))              
                    {
                        if (System.Windows.MessageBox.Show("Warning: Hardware mismatch. Are you sure to continue the device firmware update?", "Hardware mismatch warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Error,
                        System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                        {
                            return Modbus_Status.ILLEGAL_DATA_VALUE;
                        }
                    }

                    // Both versions are kept as text for the caller to show.
                    FirmwareVersion = ConvertUtil.VersionToString(ref file_format_version);
                    CurrentVersion = ConvertUtil.VersionToString(ref device_version);

                    // A downgrade is allowed only if the user confirms it; Cancel stops the
                    // update.
                    if (file_format_version < device_version)
                    {
                        if (System.Windows.MessageBox.Show("File Version older than Current Version, Continue ?", "Warning",
                            System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error) ==
                            System.Windows.MessageBoxResult.Cancel)
                        {
                            return Modbus_Status.ILLEGAL_DATA_VALUE;
                        }
                    }
                    return Modbus_Status.OK;
                default:
                    System.Windows.MessageBox.Show(string.Format("Firmware update failed: Invalid file header length - {0}", length));
                    return Modbus_Status.ILLEGAL_DATA_VALUE;
            }
        }
        /// <summary>
        /// For the two listed hardware types, returns true only when FirmwarePath contains both of
        /// the first two segments of the enum name. Any other defined value, or an undefined one,
        /// returns true.
        /// </summary>
        private bool IsSP005SP010ActualHarewareTypeFirmwareFileMatched(UInt16 actualHardwareType)
        {
            if (Enum.IsDefined(typeof(SS_Base_Module_Types), actualHardwareType))
            {
                switch (actualHardwareType)
                {
                    case (UInt16)SS_Base_Module_Types.SP_005_HARDWARE:
                    case (UInt16)SS_Base_Module_Types.SP_010_HARDWARE:
                        {
                            // Splitting on '_' gives "SP", "005" and "HARDWARE" for
                            // SP_005_HARDWARE.
                            string[] splitNames = Enum.GetName(typeof(SS_Base_Module_Types), actualHardwareType).Split('_');
                            if (splitNames.Length < 2)
                            {
                                return false;
                            }
                            // Both tests are plain case-sensitive substring searches in the path.
                            if (this.FirmwarePath.Contains(splitNames[0]))
                            {
                                return FirmwarePath.Contains(splitNames[1]);
                            }
                            else
                            {
                                return false;
                            }
                        }
                }
            }
            // Types other than the two listed are always treated as matched.
            return true;
        }
        /// <summary>
        /// Returns false only for the two listed hardware types and true for every other value,
        /// defined or not.
        /// </summary>
        private bool IsNonSP005SP010Devices(UInt16 actualHardwareType)
        {
            if (Enum.IsDefined(typeof(SS_Base_Module_Types), actualHardwareType))
            {
                switch (actualHardwareType)
                {
                    case (UInt16)SS_Base_Module_Types.SP_005_HARDWARE:
                    case (UInt16)SS_Base_Module_Types.SP_010_HARDWARE:
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// For the two listed types, requires the device model to contain the first name segment
        /// and the firmware path to contain the second. For example, "SP" must be in Model and
        /// "010" in FirmwarePath for SP_010_HARDWARE. Every other value returns true.
        /// </summary>
        private bool IsFirmwareMatchedActualDeviceByModel(ushort fwHardwareType)
        {
            if (Enum.IsDefined(typeof(SS_Base_Module_Types), fwHardwareType))
            {
                switch (fwHardwareType)
                {
                    case (UInt16)SS_Base_Module_Types.SP_005_HARDWARE:
                    case (UInt16)SS_Base_Module_Types.SP_010_HARDWARE:
                        {
                            string[] splitNames = Enum.GetName(typeof(SS_Base_Module_Types), fwHardwareType).Split('_');
                            if (splitNames.Length < 2)
                            {
                                return false;
                            }
                            // With a stream-built instance, FirmwarePath is empty, so this returns
                            // false for both listed types.
                            if (this._dvm.Model.Contains(splitNames[0]))    //SP005 or SP010
                            {
                                return FirmwarePath.Contains(splitNames[1]);
                            }
                            else
                            {
                                return false;
                            }
                        }                        
                }
            }
            return true;
        }
        /// <summary>
        /// Puts the target into boot mode and checks that the bootstrap registers respond. Each
        /// failed step shows a message through CheckError and returns that step's status. The last
        /// step writes a test pattern to DATA and returns OK when the same value reads back.
        /// </summary>
        private async Task<Modbus_Status> EnableWriteAccess()
        {
            UInt32 deviceID, deviceVersion = 0;
            UInt16 tmp16, deviceType;
            int status = 0;
            Modbus_Status ret = Modbus_Status.ILLEGAL_DATA_VALUE;

            // The interface is switched by writing back the complements of its serial number and
            // firmware version and then setting its control register.
            if (_deviceType == SmartDeviceType.ConnectionInterface)
            {
                status = _dvm.Proxy.Read<SS_Interface_Registers, UInt32>(InterfaceFirmwareVersionRegister, out deviceVersion, (ushort)0, (ushort)0);
                ret = CheckError(status, "Could not access device version (" + status.ToString() + ")");
                if (ret != Modbus_Status.OK)
                {
                    return ret;
                }
                status = _dvm.Proxy.Read<SS_Interface_Registers, UInt32>(InterfaceSerialNumberRegister, out deviceID, (ushort)0, (ushort)0);
                ret = CheckError(status, "Could not access interface device");
                if (ret != Modbus_Status.OK)
                {
                    return ret;
                }
                // Writes back the bitwise complement of the value just read, e.g. 0x00000001
                // becomes 0xFFFFFFFE.
                deviceID = ~deviceID;
                status = _dvm.Proxy.Write<SS_Interface_Registers, UInt32>(InterfaceSerialNumberRegister, deviceID, (ushort)0);
                ret = CheckError(status, "Could not initiate Boot Mode (step 1)  (" + status.ToString() + ")");
                if (ret != Modbus_Status.OK)
                {
                    return ret;
                }
                deviceVersion = ~deviceVersion;
                status = _dvm.Proxy.Write<SS_Interface_Registers, UInt32>(InterfaceFirmwareVersionRegister, deviceVersion, (ushort)0);
                ret = CheckError(status, "Could not initiate Boot Mode (step 2)  (" + status.ToString() + ")");
                if (ret != Modbus_Status.OK)
                {
                    return ret;
                }
                // Written after both complements; the 200 ms wait that follows comes before the
                // bootstrap ADDRESS check.
                tmp16 = 0x4000;
                status = _dvm.Proxy.Write<SS_Interface_Registers, UInt16>(InterfaceControlRegister, tmp16, (ushort)0);
                ret = CheckError(status, "Could not initiate Boot Mode (step 3)  (" + status.ToString() + ")");
                if (ret != Modbus_Status.OK)
                {
                    return ret;
                }
                // Gives the interface time to switch before the bootstrap registers are probed.
                await Task.Delay(200);
                ret = CheckBootStrapAddressStatus();
                if (ret != Modbus_Status.OK)
                {
                    return ret;
                }
            }
            else
            {
                // The sensor must answer a DEVICE_ID read before anything else is tried.
                status = _dvm.Proxy.Read<SS_Modbus_Register, UInt32>(SS_Modbus_Register.DEVICE_ID, out deviceID, (ushort)0, (ushort)0);
                ret = CheckError(status, "Firmware update failed: Could not access device");
                if (ret != Modbus_Status.OK)
                {
                    return ret;
                }
                // If the DEVICE_NAME read fails, the boot-mode switch is skipped and only the DATA
                // pattern check at the end is run.
                status = _dvm.Proxy.Read<SS_Modbus_Register, UInt16>(SS_Modbus_Register.DEVICE_NAME, out tmp16, (ushort)(16), (ushort)0);
                if (status == (int)Modbus_Status.OK)
                {
                    status = _dvm.Proxy.Read<SS_Modbus_Register, UInt32>(SS_Modbus_Register.FIRMWARE_VERSION, out deviceVersion, (ushort)0, (ushort)0);
                    ret = CheckError(status, "Firmware update failed: Could not access Version");
                    if (ret != Modbus_Status.OK)
                    {
                        return ret;
                    }
                    // A zero device ID is not complemented or written back; only the version is.
                    if (deviceID != 0)
                    {
                        deviceID = ~deviceID;
                        status = _dvm.Proxy.Write<SS_Modbus_Register, UInt32>(SS_Modbus_Register.DEVICE_ID, deviceID, (ushort)0);
                        ret = CheckError(status, "Firmware update failed: DEVICE ID error");
                        if (ret != Modbus_Status.OK)
                        {
                            return ret;
                        }
                    }
                    deviceVersion = ~deviceVersion;
                    status = _dvm.Proxy.Write<SS_Modbus_Register, UInt32>(SS_Modbus_Register.FIRMWARE_VERSION, deviceVersion, (ushort)0);
                    ret = CheckError(status, "Firmware update failed: VERSION error");
                    if (ret != Modbus_Status.OK)
                    {
                        return ret;
                    }
                    // Sets bit 15 of TRIGGER_REQUESTS after the complemented ID and version have
                    // been written, retrying up to 11 more times on failure.
                    tmp16 = 0x8000;
                    status = _dvm.Proxy.Write<SS_Modbus_Register, UInt16>(SS_Modbus_Register.TRIGGER_REQUESTS, tmp16, (ushort)0);
                    int ii = 0;
                    while(status != (int)Modbus_Status.OK && ii <= tryCount)
                    {
                        status = _dvm.Proxy.Write<SS_Modbus_Register, UInt16>(SS_Modbus_Register.TRIGGER_REQUESTS, tmp16, (ushort)0);
                        ii++;
                        _dvm.UILogger.LogInformation(string.Format("{0} - {1}:", "EnableWriteAccess", SS_Modbus_Register.TRIGGER_REQUESTS), string.Format("{0}", tmp16));
                    }
                    
                    // Waits 100 ms before checking that the bootstrap ADDRESS register echoes its
                    // pattern.
                    await Task.Delay(100);
                    ret = CheckBootStrapAddressStatus();
                    if (ret != Modbus_Status.OK)
                    {
                        return ret;
                    }                    
                }
            }
            // Writes a pattern to DATA and reads it back; a match returns OK.
            tmp16 = 0xA55A;
            status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.DATA, tmp16, (ushort)0);
            if (status == (int)Modbus_Status.OK)
            {
                status = _dvm.Proxy.Read<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.DATA, out deviceType, (ushort)0, (ushort)0);
                if (deviceType == tmp16)
                {
                    return Modbus_Status.OK;
                }
            }
            // When the pattern write or read-back doesn't succeed, the status from the last
            // earlier step is returned.
            return ret;
        }

        /// <summary>
        /// Sends one data record to the bootstrap layer in three writes: the data bytes, then the
        /// 16-bit address, then the length with 0x0100 added, which starts the write. It stops at
        /// the first write that fails and returns that status converted to Modbus_Status.
        /// </summary>
        private Modbus_Status WriteRecord(UInt16 address, byte[] data, ushort recordSize)
        {
            Modbus_Status ret = Modbus_Status.ILLEGAL_DATA_VALUE;

            // Caps a record at the 32-byte size of the shared buffer.
            if (recordSize > _recordSize)
            {
                System.Windows.MessageBox.Show(string.Format("Firmware update failed: Record size of {0} bytes exceeds maximum size (32 byte).", recordSize));
                return Modbus_Status.ILLEGAL_DATA_VALUE;
            }
            int status = 0;
            UInt16 tmp16 = 0;

            // Calculate CRC
            this._expectedCRC = this.CalculateCRC(this._expectedCRC, data, recordSize);

            // Byte-swap data
            Array.Reverse(data);

            // The CRC is updated before Array.Reverse, so it covers the bytes in file order.
            // Array.Reverse flips the whole 32-byte buffer, not only recordSize bytes.
            status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, Byte[]>(SS_Modbus_BootStrap_Registers.DATA, data, (ushort)recordSize);
            if (status != (int)Modbus_Status.OK)
            {
                Enum.TryParse(status.ToString(), out ret);
                return ret;
            }

            status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.ADDRESS, address, (ushort)0);
            if (status != (int)Modbus_Status.OK)
            {
                Enum.TryParse(status.ToString(), out ret);
                return ret;
            }

            // Write control
            tmp16 = (UInt16)(recordSize + 0x0100);
            // For a 16-byte record the control value is 16 + 0x0100 = 0x0110.
            status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.CONTROL_LENGTH, tmp16, (ushort)0);
            if (status != (int)Modbus_Status.OK)
            {
                Enum.TryParse(status.ToString(), out ret);
                return ret;
            }
            return Modbus_Status.OK;
        }
        /// <summary>
        /// Standard Modbus CRC-16: each byte is XORed into the low bits, then eight shifts follow,
        /// each XORing in the reflected polynomial 0xA001 when the bit shifted out was 1. The state
        /// lives in _expectedCRC, which is updated in place and also returned.
        /// </summary>
        private ushort CalculateCRC(ushort currentCRC, byte[] data, int length)
        {
            for (int i = 0; i < length; i++)
            {
                // With the seed 0xFFFF and a first byte of 0x01, the register becomes 0xFFFE
                // before the eight shift steps.
                this._expectedCRC ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((this._expectedCRC & 1) != 0)
                    {
                        this._expectedCRC >>= 1;
                        this._expectedCRC ^= 0xA001;
                    }
                    else
                    {
                        this._expectedCRC >>= 1;
                    }
                }
            }
            return this._expectedCRC;
        }
        /// <summary>
        /// Returns OK when status equals OK; otherwise shows errorMessage in a dialog and returns
        /// status as a Modbus_Status.
        /// </summary>
        private Modbus_Status CheckError(int status, string errorMessage)
        {
            Modbus_Status ret = Modbus_Status.OK;
            if (status != (int)Modbus_Status.OK)
            {
                System.Windows.MessageBox.Show(errorMessage, "Error", System.Windows.MessageBoxButton.OK,
                                                   System.Windows.MessageBoxImage.Error);
                // Enum.TryParse accepts a numeric string, so status 3 becomes (Modbus_Status)3
                // even when no member has that value.
                Enum.TryParse(status.ToString(), out ret);
                return ret;
            }

            return ret;
        }
        /// <summary>
        /// Checks that the bootstrap ADDRESS register accepts and echoes 0x5AA5, which is the test
        /// for programming mode. If it doesn't, the code writes the value that follows the comment
        /// Reset to CONTROL_LENGTH before it returns.
        /// </summary>
        private Modbus_Status CheckBootStrapAddressStatus()
        {
            int status = 0;
            Modbus_Status ret = Modbus_Status.OK;
            UInt16 tmp16;
            tmp16 = 0x5AA5;
            // The first write is followed by up to 11 logged retries with no delay between them.
            status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.ADDRESS, tmp16, (ushort)0);
            int ii = 0;
            while (status != (int)Modbus_Status.OK && ii <= tryCount)
            {
                status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.ADDRESS, tmp16, (ushort)0);
                ii++;
                _dvm.UILogger.LogInformation(string.Format("{0} - Attempt #{1} to Write {2}:", "EnableWriteAccess", ii, SS_Modbus_BootStrap_Registers.ADDRESS), string.Format("{0}", tmp16));
            }

            // When every attempt fails, the result is CheckError's verdict on the reset write, not
            // on the pattern write.
            if ((status != (int)Modbus_Status.OK))
            {
                System.Windows.MessageBox.Show("Firmware update failed: ADDRESS error");
                // Reset
                tmp16 = 0x1000;
                status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.CONTROL_LENGTH, tmp16, (ushort)0);
                ret = CheckError(status, "Firmware update failed: Reset command error");
                return ret;
            }

            // Check that the module entered programming mode.
            tmp16 = 0;
            // Reads ADDRESS back into tmp16, which was set to zero just before.
            status = _dvm.Proxy.Read<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.ADDRESS, out tmp16, (ushort)0, (ushort)0);
            ret = CheckError(status, "Firmware update failed: ADDRESS error");
            if (ret != Modbus_Status.OK)
            {
                return ret;
            }
            // Any read-back other than the pattern counts as not being in programming mode.
            if (tmp16 != 0x5AA5)
            {
                System.Windows.MessageBox.Show("Firmware update failed: Could not enable programming mode", "Error", System.Windows.MessageBoxButton.OK,
                                                   System.Windows.MessageBoxImage.Error);
                // Reset
                tmp16 = 0x1000;
                status = _dvm.Proxy.Write<SS_Modbus_BootStrap_Registers, UInt16>(SS_Modbus_BootStrap_Registers.CONTROL_LENGTH, tmp16, (ushort)0);
                if (status != (int)Modbus_Status.OK)
                {
                    System.Windows.MessageBox.Show("Firmware update failed: Reset command error");
                }
                // Returns the Modbus_Status value whose number is 1.
                ret = (Modbus_Status)Convert.ToUInt32(1);
                return ret;
            }
            return ret;
        }
    }
}
