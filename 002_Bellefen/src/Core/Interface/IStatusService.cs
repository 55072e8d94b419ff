/*
 * Exposes five status topics through read-only properties: motion, machine config, IO, task and
 * interpreter.
 */
namespace Bellefen.Core.Interface
{
   public interface IStatusService
   {
      MotionStatusTopic MotionStatusTopic { get; }
      MachineConfigTopic MachineConfigTopic { get; }
      IoStatusTopic IoStatusTopic { get; }
      TaskStatusTopic TaskStatusTopic { get; }
      InterpStatusTopic InterpStatusTopic { get; }
   }
}
