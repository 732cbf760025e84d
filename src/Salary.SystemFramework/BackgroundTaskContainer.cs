using System;
using System.Collections.Generic;

namespace Salary.SystemFramework
{
    /// <summary>
    /// Progress of background tasks: for each task id, the stack of percent ranges its current
    /// sub-tasks cover.
    /// </summary>
    public class BackgroundTaskContainer
    {
        private static readonly Dictionary<Guid, Stack<int[]>> _Tasks = new Dictionary<Guid, Stack<int[]>>();

        /// <summary>
        /// Starts a sub-task covering fromPercent..toPercent of the task; Guid.Empty does nothing.
        /// </summary>
        public static void EnterSubTask(Guid taskID, int fromPercent, int toPercent)
        {
            if (taskID == Guid.Empty)
            {
                return;
            }
            lock (_Tasks)
            {
                Stack<int[]> ranges;
                if (!_Tasks.TryGetValue(taskID, out ranges))
                {
                    ranges = new Stack<int[]>();
                    _Tasks[taskID] = ranges;
                }
                ranges.Push(new int[] { fromPercent, toPercent });
            }
        }

        /// <summary>
        /// Ends the innermost sub-task; the task is forgotten when none is left.
        /// </summary>
        public static void ExitSubTask(Guid taskID)
        {
            if (taskID == Guid.Empty)
            {
                return;
            }
            lock (_Tasks)
            {
                Stack<int[]> ranges;
                if (!_Tasks.TryGetValue(taskID, out ranges))
                {
                    return;
                }
                if (ranges.Count > 0)
                {
                    ranges.Pop();
                }
                if (ranges.Count == 0)
                {
                    _Tasks.Remove(taskID);
                }
            }
        }
    }
}
