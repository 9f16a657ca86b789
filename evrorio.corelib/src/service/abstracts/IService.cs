/*
 * Service contract: an initialization task, and a shutdown that receives the application's exit
 * code.
 */
using System.Threading.Tasks;

namespace evrorio.corelib.service.abstracts
{
    public interface IService
    {
        Task Initialization { get; }

        void Shutdown(int applicationExitCode);
    }
}
