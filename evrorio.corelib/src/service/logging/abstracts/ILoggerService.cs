using evrorio.baselib.abstracts;
using evrorio.corelib.service.abstracts;

namespace evrorio.corelib.service.logging.abstracts
{
    /// <summary>
    /// The logger as a service of the application.
    /// </summary>
    public interface ILoggerService : ILogger, IService
    {
    }
}
