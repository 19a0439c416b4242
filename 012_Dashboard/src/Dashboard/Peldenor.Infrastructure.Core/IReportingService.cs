/*
 * WCF contract for sending reports for an action trigger. Explicit operation names give the
 * synchronous and task-based methods distinct names on the wire, and the session mode allows
 * sessions without requiring them.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using Peldenor.ZALVATIA.ApplicationLibrary;


namespace Peldenor.Infrastructure.Core
{
    [ServiceContractAttribute(Namespace = "http://ZALVATIAReporting.peldenor.com", Name = "PeldenorReportingService", SessionMode = SessionMode.Allowed)]
    public interface IReportingService
    {

        [OperationContractAttribute(Name = "SendReport")]
        bool SendReport(ActionTrigger actionTrigger, DateTime beginDateTime, DateTime endDateTime);

        [OperationContractAttribute(Name = "SendReportAsynchronous")]
        Task<bool> SendReportAsync(ActionTrigger actionTrigger, DateTime beginDateTime, DateTime endDateTime);

        /// <summary>
        /// Takes only the trigger, with no time range, unlike the two report calls above.
        /// </summary>
        [OperationContractAttribute(Name = "SendReportStateAsynchronous")]
        Task<bool> SendReportStateAsync(ActionTrigger actionTrigger);
    }
}
