/*
 * Restart flag, which TaskRunMessageService reads before queuing tasks, plus the action that exits
 * for a restart.
 */
using System;

namespace TelviVio.Domain
{
    class RuntimeState
    {
        public bool IsRestartRequested { get; set; }
        public Action ExitForRestart { get; set; }
    }
}
