using Salary.Common.ExecuteInfo;

namespace Salary.DataAccess
{
    /// <summary>
    /// Whoever starts a change: it is named in messages and logs, and when it has an
    /// ExeInfoContainer, each command records what it did under that node.
    /// </summary>
    public interface ICommandCaller
    {
        ExecuteInfoBase ExeInfoContainer { get; }

        string CallerDescription { get; }

        /// <summary>
        /// Written to UpdateLogDetail.caller_style.
        /// </summary>
        int CallerStyle { get; }
    }
}
