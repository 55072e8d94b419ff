/*
 * Holds the status workspace's view models: a name/value pair with a state, a fixed lifter
 * configuration summary, a per-axis amplifier view model and a fixed health-issue summary. The
 * amplifier view model joins two inputs. EthercatStatus, pushed in by EthercatDeviceStatusVm,
 * decides whether drive state can be shown. Update copies the enable, fault and in-position flags
 * from the AxisMotionStatus whose index matches. Each derived text is raised from the setter of
 * its source, so bindings to the text refresh on their own. Nothing here writes the home and Sigma
 * properties; they are set from outside through public setters.
 */
using Solsarel.Cnc.Machine.Lifter;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Configuration;

using Bellefen.Core;

using ReactiveUI;

using System;

namespace Solsarel.Mint.Workspaces.Status
{
   public class MachineStatusValueVm : ReactiveObject
   {
      public string Name { get; }

      string value_;
      public string Value
      {
         get => value_;
         set => this.RaiseAndSetIfChanged( ref value_, value );
      }

      MachineStatusValueState state_;
      public MachineStatusValueState State
      {
         get => state_;
         set => this.RaiseAndSetIfChanged( ref state_, value );
      }

      /// <summary>
      /// Writes value_ directly, skipping notification since nothing can be subscribed yet; State
      /// stays at the enum default until set.
      /// </summary>
      public MachineStatusValueVm( string name, string value )
      {
         Name  = name;
         value_ = value;
      }
   }

   /// <summary>
   /// Plain class without change notification: every string is computed once from the LifterConfig,
   /// so later config edits show only in a new instance.
   /// </summary>
   public class LifterStatusVm
   {
      public string Name     { get; }
      public string Enabled  { get; }
      public string Center   { get; }
      public string Deadband { get; }

      public LifterStatusVm( LifterConfig lifter )
      {
         if( lifter == null )
         {
            throw new ArgumentNullException( nameof( lifter ) );
         }

         Name     = $"Lifter {lifter.Index.Value}";
         Enabled  = lifter.Enabled.Value
                    ? "Enabled"
                    : "Disabled";
         // Format 0.### rounds to at most three decimals and drops trailing zeros, e.g. 12.5 gives
         // "12.5" and 0.12345 gives "0.123", using the current culture's decimal separator.
         Center   = $"{lifter.CenterPosition.Value:0.###} {lifter.Units.Value.Abbreviation}";
         // Negative offset first, then positive, e.g. 0.5 and 1.25 give "0.5 / 1.25"; each value
         // prints with whatever sign it carries.
         Deadband = $"{lifter.NegativeOffset.Value:0.###} / {lifter.PositiveOffset.Value:0.###}";
      }
   }

   public class AmplifierStatusVm : ReactiveObject
   {
      public int    Index { get; }
      public string Axis  { get; }

      /// <summary>
      /// Null means no bus device is attached; DriveStatusAvailable treats that as available, so
      /// such an amplifier shows its motion flags rather than "Unknown".
      /// </summary>
      EthercatDiagnosticStatus? ethercatStatus_;
      public EthercatDiagnosticStatus? EthercatStatus
      {
         get => ethercatStatus_;
         set
         {
            // RaiseAndSetIfChanged notifies only when the reference changes, but the dependents
            // below are raised every time, so reassigning the same status object, whose Ready may
            // differ, still refreshes the texts.
            this.RaiseAndSetIfChanged( ref ethercatStatus_, value );
            this.RaisePropertyChanged( nameof( DriveStatusAvailable ) );
            this.RaisePropertyChanged( nameof( ShowSigma7Diagnostics ) );
            this.RaisePropertyChanged( nameof( FaultText ) );
            this.RaisePropertyChanged( nameof( EnabledText ) );
            this.RaisePropertyChanged( nameof( InPositionText ) );
         }
      }

      /// <summary>
      /// False only when a status is attached and not Ready; e.g. a present but not-Ready device
      /// makes the enabled, fault and in-position texts read "Unknown".
      /// </summary>
      public bool DriveStatusAvailable => EthercatStatus == null || EthercatStatus.Ready;
      /// <summary>
      /// Requires both the drive's Sigma diagnostics flag and an available status; the setters of
      /// both inputs raise this name.
      /// </summary>
      public bool ShowSigma7Diagnostics => HasSigma7Diagnostics && DriveStatusAvailable;

      bool hasSigma7Diagnostics_;
      public bool HasSigma7Diagnostics
      {
         get => hasSigma7Diagnostics_;
         set
         {
            this.RaiseAndSetIfChanged( ref hasSigma7Diagnostics_, value );
            this.RaisePropertyChanged( nameof( ShowSigma7Diagnostics ) );
         }
      }

      bool enabled_;
      public bool Enabled
      {
         get => enabled_;
         // Enabled, Faulted and InPosition have private setters, so only Update changes them.
         private set
         {
            this.RaiseAndSetIfChanged( ref enabled_, value );
            this.RaisePropertyChanged( nameof( EnabledText ) );
         }
      }

      public string EnabledText
      {
         get
         {
            // Unavailability takes precedence, so a stale true Enabled still reads "Unknown" while
            // the device is not Ready.
            if( !DriveStatusAvailable )
            {
               return "Unknown";
            }

            return Enabled ? "Enabled" : "Disabled";
         }
      }

      bool faulted_;
      public bool Faulted
      {
         get => faulted_;
         private set
         {
            this.RaiseAndSetIfChanged( ref faulted_, value );
            this.RaisePropertyChanged( nameof( FaultText ) );
         }
      }

      public string FaultText
      {
         get
         {
            if( !DriveStatusAvailable )
            {
               return "Unknown";
            }

            return Faulted ? "Fault" : "OK";
         }
      }

      bool inPosition_;
      public bool InPosition
      {
         get => inPosition_;
         private set
         {
            this.RaiseAndSetIfChanged( ref inPosition_, value );
            this.RaisePropertyChanged( nameof( InPositionText ) );
         }
      }

      public string InPositionText
      {
         get
         {
            if( !DriveStatusAvailable )
            {
               return "Unknown";
            }

            return InPosition ? "In Position" : "Not In Position";
         }
      }

      HomingState homeState_;
      public HomingState HomeState
      {
         get => homeState_;
         set
         {
            this.RaiseAndSetIfChanged( ref homeState_, value );
            this.RaisePropertyChanged( nameof( HomeStateText ) );
         }
      }

      public string HomeStateText
      {
         // Shows the enum member's name, so renaming a HomingState member changes the displayed
         // text.
         get { return HomeState.ToString(); }
      }

      /// <summary>
      /// HomeSwitchText ignores this flag and reports only HomeSwitch.
      /// </summary>
      bool hasHomeSwitch_;
      public bool HasHomeSwitch
      {
         get => hasHomeSwitch_;
         set => this.RaiseAndSetIfChanged( ref hasHomeSwitch_, value );
      }

      bool homeSwitch_;
      public bool HomeSwitch
      {
         get => homeSwitch_;
         set
         {
            this.RaiseAndSetIfChanged( ref homeSwitch_, value );
            this.RaisePropertyChanged( nameof( HomeSwitchText ) );
         }
      }

      public string HomeSwitchText
      {
         get
         {
            return HomeSwitch
                   ? "Active"
                   : "Inactive";
         }
      }

      /// <summary>
      /// Each Sigma flag drives one text and, unlike the enabled, fault and in-position texts,
      /// never reads "Unknown"; only ShowSigma7Diagnostics depends on DriveStatusAvailable.
      /// </summary>
      bool sigmaWarning_;
      public bool SigmaWarning
      {
         get => sigmaWarning_;
         set
         {
            this.RaiseAndSetIfChanged( ref sigmaWarning_, value );
            this.RaisePropertyChanged( nameof( SigmaWarningText ) );
         }
      }

      public string SigmaWarningText
      {
         get
         {
            return SigmaWarning
                   ? "Warning"
                   : "OK";
         }
      }

      bool sigmaFault_;
      public bool SigmaFault
      {
         get => sigmaFault_;
         set
         {
            this.RaiseAndSetIfChanged( ref sigmaFault_, value );
            this.RaisePropertyChanged( nameof( SigmaFaultText ) );
         }
      }

      public string SigmaFaultText
      {
         get
         {
            return SigmaFault
                   ? "Fault"
                   : "OK";
         }
      }

      bool sigmaOperationEnabled_;
      public bool SigmaOperationEnabled
      {
         get => sigmaOperationEnabled_;
         set
         {
            this.RaiseAndSetIfChanged( ref sigmaOperationEnabled_, value );
            this.RaisePropertyChanged( nameof( SigmaStateText ) );
         }
      }

      public string SigmaStateText
      {
         get
         {
            return SigmaOperationEnabled
                   ? "Enabled"
                   : "Disabled";
         }
      }

      bool sigmaVoltageEnabled_;
      public bool SigmaVoltageEnabled
      {
         get => sigmaVoltageEnabled_;
         set
         {
            this.RaiseAndSetIfChanged( ref sigmaVoltageEnabled_, value );
            this.RaisePropertyChanged( nameof( SigmaBusVoltageText ) );
         }
      }

      public string SigmaBusVoltageText
      {
         get
         {
            return SigmaVoltageEnabled
                   ? "On"
                   : "Off";
         }
      }

      bool sigmaTuningConfigError_;
      public bool SigmaTuningConfigError
      {
         get => sigmaTuningConfigError_;
         set
         {
            this.RaiseAndSetIfChanged( ref sigmaTuningConfigError_, value );
            this.RaisePropertyChanged( nameof( SigmaConfigurationText ) );
         }
      }

      public string SigmaConfigurationText
      {
         get
         {
            return SigmaTuningConfigError
                   ? "Error"
                   : "OK";
         }
      }

      /// <summary>
      /// Both raw fields start as "0x0000" so a zero code shows before any diagnostics arrive;
      /// setters store the given string without formatting.
      /// </summary>
      string sigmaErrorCode_ = "0x0000";
      public string SigmaErrorCode
      {
         get => sigmaErrorCode_;
         set => this.RaiseAndSetIfChanged( ref sigmaErrorCode_, value );
      }

      string sigmaStatusRaw_ = "0x0000";
      public string SigmaStatusRaw
      {
         get => sigmaStatusRaw_;
         set => this.RaiseAndSetIfChanged( ref sigmaStatusRaw_, value );
      }

      public AmplifierStatusVm( MachineAxisConfig axis )
      {
         if( axis == null )
         {
            throw new ArgumentNullException( nameof( axis ) );
         }

         Index = axis.Index.Value;
         // Coordinate is trimmed and upper-cased, so " x" in the configuration displays as "X". A
         // null axis throws before any field is set.
         Axis = axis.Coordinate.Value.Trim().ToUpperInvariant();
      }

      public void Update( AxisMotionStatus axis )
      {
         // A null status or one for another axis is ignored, so a caller can hand every axis
         // status to every amplifier view model and only the match applies.
         if( axis == null ||
             axis.Index != Index )
         {
            return;
         }

         // Each setter notifies only on a real change and then refreshes its text property.
         Enabled    = axis.Enabled;
         Faulted    = axis.Fault;
         InPosition = axis.InPosition;
      }
   }

   /// <summary>
   /// Immutable summary whose texts are computed once from the issue, so a changed issue needs a
   /// new instance.
   /// </summary>
   public sealed class MachineHealthIssueVm
   {
      public string Title { get; }
      public string Detail { get; }
      public string Severity { get; }
      public string RunPolicy { get; }
      public bool Faulted { get; }

      public MachineHealthIssueVm( MachineHealthIssue issue )
      {
         if( issue == null )
         {
            throw new ArgumentNullException( nameof( issue ) );
         }

         Title     = issue.Title;
         Detail    = issue.Detail;
         // Only the Faulted severity counts as a fault; every other severity becomes "Warn" here
         // and "Attention" on the view's card.
         Faulted   = issue.Severity == MachineAbortCauseHealthSeverity.Faulted;
         Severity  = Faulted ? "Fault" : "Warn";
         RunPolicy = issue.BlocksRun ? "Run blocked" : "Run permitted";
      }
   }
}
