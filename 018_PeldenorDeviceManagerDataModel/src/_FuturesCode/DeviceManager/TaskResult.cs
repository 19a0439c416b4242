/*
 * Pairs a target name with a Status to describe one task's outcome.
 */
using System.Threading.Tasks;

namespace Peldenor.DeviceManager
{
    public class TaskResult
    {
        public string TargetName
        {
            get; set;
        }
        public Status TaskStatus {  get; set; }

        public TaskResult()
        {
                
        }
    }
}
