/*
 * Five message levels from Error (-2) to Warning (2), plus aliases.
 */
namespace Business.Utils
{
    public enum UMessageType
    {
        Error = -2,
        Fault = -1,
        Success = 0,
        Information = 1,
        Warning = 2,
        /// <summary>
        /// Aliases share their target's value, so comparing error with Error yields true.
        /// </summary>
        error = Error,
        ERROR = Error,
        fatal_error = Error,
        ErroCritico = Error,
        Exception = Fault,
        BadRequest = Fault,
        Wrong = Fault,
        ALERT = Warning,
        success = Success
    }
}
