/*
 * Declares a service's command operations, grouped under task, config, motion and io headings.
 * Each Send method takes its own arguments plus an optional CommandStatusEventArgs callback and a
 * millisecond timeout, both defaulting to null and 0, and returns an int. SatisfyCommand and
 * AbortCommand act on an int ticket id. The task-plan, mode and state senders, and two axis
 * setters, also take an interpreter name that defaults to CommandStrings.CMD_INTERP_EXECUTE.
 */
using System;
using System.Collections.Generic;
using Bellefen.Core;

namespace Bellefen.Service
{
   /// <summary>
   /// Extends IService, so every implementation also reports Ready, Required and Name.
   /// </summary>
   public interface ICommandService : IService
   {
      /// <summary>
      /// Both ticket methods take an int, the same type that each Send method returns.
      /// </summary>
      void SatisfyCommand(int ticketId);
      void AbortCommand(int ticketId);
      // task service
      int SendTaskAbort(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcTaskPlanRun(int lineNumber, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcTaskPlanPause(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcTaskPlanStep(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcTaskPlanResume(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcTaskPlanSynch(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcTaskPlanExecute(string cmd, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcTaskPlanOpen(string filepath, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcTaskPlanInit(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      /// <summary>
      /// Unlike the task methods around them, the block-delete and optional-stop setters take no
      /// interpreter argument.
      /// </summary>
      int SendEmcTaskPlanSetBlockDelete(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcTaskPlanSetOptionalStopEnable(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      /// <summary>
      /// Mode and state come from the TaskMode and TaskState enums, where alias members share the
      /// value of the member they name.
      /// </summary>
      int SendEmcTaskSetMode(TaskMode mode, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcTaskSetState(TaskState state, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      // config service
      int SendEmcSetDebug(int debugLevel, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      // motion service
      int SendEmcAxisHome(int axisIndex, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcAxisUnHome(int axisIndex, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcAxisOverrideLimits(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      /// <summary>
      /// Of the motion senders, only the axis max velocity and max acceleration setters take an
      /// interpreter name.
      /// </summary>
      int SendAxisSetMaxVelocity(int axisIndex, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendAxisSetMaxAcceleration(int axisIndex, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0, string interpreter = CommandStrings.CMD_INTERP_EXECUTE);
      int SendEmcSetCoolantFlood(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcSetCoolantMist(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcSpindleOn(bool enable, double speed, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcSetSpindleBrake(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcTrajSetSpindleOverrideEnable(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcTrajSetSpindleOverride(double scale, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcSetAdaptiveFeed(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcTrajSetFeedOverride(double scale, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcTrajSetFeedholdEnabled(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcTrajSetFeedOverrideEnabled(bool enable, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcSetRapidOverride(double scale, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcAxisMaxPositionLimit(int axisIndex, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcAxisMinPositionLimit(int axisIndex, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcAxisJog(int axisIndex, double velocity, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      /// <summary>
      /// Takes a distance as well as the velocity that the continuous jog above takes.
      /// </summary>
      int SendEmcAxisIncrJog(int axisIndex, double velocity, double distance, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcAxisAbort(int axisIndex, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendLoadToolTable(Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      /// <summary>
      /// Sends an enumerable of ToolData entries, while SendLoadToolTable above sends no table
      /// data.
      /// </summary>
      int SendUpdateToolTable(IEnumerable<ToolData> tableData, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      int SendEmcTrajSetMaxVelocity(double velocity, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      /// <summary>
      /// TrajectoryMode selects Free, Coord or Teleop motion.
      /// </summary>
      int SendEmcTrajSetMode(TrajectoryMode mode, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      // io service
      int SendEmcSetAnalogOutput(int index, double value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      /// <summary>
      /// Outputs are addressed by int index. The digital setter takes a bool and the analog one
      /// takes a double.
      /// </summary>
      int SendEmcSetDigitalOutput(int index, bool value, Action<CommandStatusEventArgs> callback = null, int msTimeout = 0);
      /// <summary>
      /// Returns nothing and takes no callback or timeout, so its outcome cannot be followed
      /// through a ticket, SatisfyCommand, AbortCommand or a status callback.
      /// </summary>
      void SendShutdown();
   }

}
