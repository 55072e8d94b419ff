/*
 * Holds the interpreter name that the ICommandService task methods use as their default.
 */
namespace Bellefen.Core
{
   public static class CommandStrings
   {
      public const string CMD_INTERP_EXECUTE = "execute";
   }
}
