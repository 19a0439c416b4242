/*
 * Handles a POST whose JSON body describes a device to add. It reads each known field, falls back
 * to a default when the field is absent, converts the values to typed ones, and passes them all to
 * the parameterized AddDevice overload, whose result becomes the HTTP response.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using Microsoft.Owin;
using Owin;
using Peldenor.Infrastructure.Core;
using System.IO.Ports;
using System.Windows.Forms;

using System.ServiceProcess;
using System.ServiceModel;
using System.Configuration.Install;
using System.Collections.Concurrent;

using System.Web;
using Peldenor.Logger;


using Newtonsoft.Json;



using Newtonsoft.Json.Linq;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.FileSystems;
using Newtonsoft.Json.Converters;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using log4net;


namespace Peldenor.Infrastructure.ServiceManager
{
    public partial class ZalvatiaServiceController : ApiController
    {
        [HttpPost]//only allow Post method
        public IHttpActionResult AddDevice() {
            // Blocks on the body read through .Result, then parses without a schema into a dynamic
            // object; a key missing from the body yields null instead of throwing.
            dynamic jsonObj = JsonConvert.DeserializeObject(Request.Content.ReadAsStringAsync().Result);

            string family = jsonObj.family == null ? "" : jsonObj.family.Value;
            string model = jsonObj.model == null ? "" : jsonObj.model.Value;
            string itf = jsonObj.itf == null ? "" : jsonObj.itf.Value;
            string deviceAddress = jsonObj.deviceAddress == null ? "" : jsonObj.deviceAddress.Value;
            // Applying ToString to the raw value lets callers send endPointAddress and deviceID as
            // either JSON numbers or strings.
            string endPointAddress = jsonObj.endPointAddress == null ? "" : jsonObj.endPointAddress.Value.ToString();
            string deviceID = jsonObj.deviceID == null ? "" : jsonObj.deviceID.Value.ToString();
            string user = jsonObj.user == null ? "" : jsonObj.user.Value;

            string password = jsonObj.password == null ? "" : jsonObj.password.Value;
            // Secure connection and disconnectAfterRead both default to true when omitted.
            bool useSecureConnection = jsonObj.useSecureConnection == null ? true : jsonObj.useSecureConnection.Value;

            // Parsing the text form accepts both 10 and "10"; a non-numeric value such as "ten"
            // makes Int32.Parse throw.
            int interval = jsonObj.interval == null ? 5 : Int32.Parse(jsonObj.interval.Value.ToString());
            string deviceName = jsonObj.deviceName == null ? "" : jsonObj.deviceName.Value;
            bool disconnectAfterRead = jsonObj.disconnectAfterRead == null ? true : jsonObj.disconnectAfterRead.Value;

            // Json.NET stores JSON integers as long, so the explicit cast narrows them to int.
            int baud = jsonObj.baud == null ? 115200 : (int)jsonObj.baud.Value;
            int databits = jsonObj.databits == null ? 8 : (int)jsonObj.databits.Value;
            // Stop bits and parity are cast from their numeric enum values, so the JSON must carry
            // numbers rather than names.
            StopBits stopbits = jsonObj.stopbits == null ? StopBits.One : (StopBits)jsonObj.stopbits.Value;
            Parity parity = jsonObj.parity == null ? Parity.Even : (Parity)jsonObj.parity.Value;

            // Arguments are positional: interval, deviceName and disconnectAfterRead come after
            // the serial settings.
            return AddDevice(family, model, itf, deviceAddress, endPointAddress, deviceID, user, password, useSecureConnection, baud, databits, stopbits, parity
                            , interval, deviceName, disconnectAfterRead);
        }
    }
}
