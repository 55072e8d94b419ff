/*
 * Status topics carry a type label and a settable Ready flag, and providers return one.
 */
namespace Bellefen.Core
{
   public interface IStatusTopic
   {
      string Type { get; }
      bool Ready { get; set; }
   }

   public interface IStatusTopicProvider<T> where T : IStatusTopic
   {
      T GetStatusTopic();
   }
}
