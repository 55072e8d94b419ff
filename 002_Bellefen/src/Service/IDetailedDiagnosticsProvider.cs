/*
 * Starts detailed diagnostics and returns an IDisposable handle for the caller to hold.
 */
using System;

namespace Bellefen.Service
{
   public interface IDetailedDiagnosticsProvider
   {
      IDisposable BeginDetailedDiagnostics();
   }
}
