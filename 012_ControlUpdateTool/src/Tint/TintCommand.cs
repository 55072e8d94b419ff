/*
 * Immutable command record that pairs a command type with an optional untyped argument and a flag
 * for asynchronous execution. Only the command type is required, and the async flag defaults to
 * true.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.IO.Ports;

using Solsarel.Core;

namespace ControlUpdateTool.Tint {
public class TintCommand
{
  public TintCommandType CommandType { get; }
  public object Argument { get; }
  public bool ExecuteAsync { get; }


  public TintCommand(TintCommandType commandType, object argument = null, bool executeAsync = true)
  {
    CommandType = commandType;
    Argument = argument;
    ExecuteAsync = executeAsync;
  }
}


}
