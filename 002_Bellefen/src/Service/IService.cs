namespace Bellefen.Service
{
   /// <summary>
   /// Required marks services that must be Ready; Name identifies the service.
   /// </summary>
   public interface IService
   {
      // get ready state of service
      bool Ready { get; }
      bool Required { get; }
      string Name { get; }
   }
}
