/*
 * Edits a KeyJogConfig made of a key map, handled by a nested JogKeyMapVm, and three jog feed
 * rates shown as whole-number percent boxes. The model stores each rate as a fraction, and each
 * box shows it times 100, rounded. For example, 0.25 shows as 25, and typing 30 stores 0.3. On
 * activation the boxes are filled from Model. Four watchers, each given 250.0 as their last
 * argument to WatchVmValue, then rebuild Model as a new KeyJogConfig whenever the key map or one
 * box changes, copying the other three fields from the current Model.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Solsarel.Cnc.Configuration;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
	public class KeyJogConfigVm : EditableVmBase<KeyJogConfig>
	{
		public string JogFeedTitle
		{
			get { return Translator.Translate( "Jog Feed Rates" ); }
		}

		public JogKeyMapVm JogKeyMapVm { get; }
		public TitledIntTextBoxVm LowJogFeedPercentageVm { get; }
		public TitledIntTextBoxVm MediumJogFeedPercentageVm { get; }
		public TitledIntTextBoxVm HighJogFeedPercentageVm { get; }

		public KeyJogConfigVm( EditingVmCommonServices services,
							   IEnumerable<MachineAxisConfig> axesConfigs,
							   IMachineKeyCommandRegistry commandRegistry )
			: base( services )
		{
			// Gives the watchers and UpdateVmsWithModel a model to read before any AssignModel
			// call.
			Model = KeyJogConfig.GetDefault();

			JogKeyMapVm = new JogKeyMapVm( Services, axesConfigs, commandRegistry );

			// Each box is built with the full int range, and its input's minimum is then raised to
			// 0, so only the lower end is bounded.
			LowJogFeedPercentageVm = new TitledIntTextBoxVm(
									   Translator.Translate( "Low Feed (%)" ),
									   SchedulerProvider,
									   Translator,
									   int.MinValue,
									   int.MaxValue );
			LowJogFeedPercentageVm.UserInput.MinValue = 0;

			MediumJogFeedPercentageVm = new TitledIntTextBoxVm(
										  Translator.Translate( "Medium Feed (%)" ),
										  SchedulerProvider,
										  Translator,
										  int.MinValue,
										  int.MaxValue );
			MediumJogFeedPercentageVm.UserInput.MinValue = 0;

			HighJogFeedPercentageVm = new TitledIntTextBoxVm(
										Translator.Translate( "High Feed (%)" ),
										SchedulerProvider,
										Translator,
										int.MinValue,
										int.MaxValue );
			HighJogFeedPercentageVm.UserInput.MinValue = 0;

			// The key map editor receives the same three input objects the boxes use, not copies
			// of their values.
			JogKeyMapVm.AssignFeedRateInputs( LowJogFeedPercentageVm.UserInput,
											  MediumJogFeedPercentageVm.UserInput,
											  HighJogFeedPercentageVm.UserInput );

			this.WhenActivated( disposables =>
			{
				// Fills the boxes from whatever Model holds at activation time.
				UpdateVmsWithModel( Model );

				this.WatchVmValue( SchedulerProvider,
				                   x => x.JogKeyMapVm.Model,
				                   ( KeyMap keymap ) =>
				                   {
					                   // If the key map editor's model is already the instance
					                   // held in Model, no new config is built.
					                   if ( ReferenceEquals( keymap, Model?.KeyMap ) ) return;
					                   Model = new KeyJogConfig( keymap,
					                                             Model.LowJogFeedPercentage,
					                                             Model.MediumJogFeedPercentage,
					                                             Model.HighJogFeedPercentage );
				                   },
				                   disposables,
				                   250.0 );

				this.WatchVmValue( SchedulerProvider,
				                   x => x.LowJogFeedPercentageVm.UserInput.Value,
				                   ( int low ) =>
				                   {
					                   // Compares against the stored fraction converted back to a
					                   // percent. When 0.25 is stored, a box value of 25 is
					                   // ignored, so the echo of UpdateVmsWithModel does not
					                   // replace Model with identical data.
					                   if ( low == ( int ) Math.Round( Model.LowJogFeedPercentage * 100.0 ) ) return;
					                   Model = new KeyJogConfig( Model.KeyMap,
					                                             low * 0.01,
					                                             Model.MediumJogFeedPercentage,
					                                             Model.HighJogFeedPercentage );
				                   },
				                   disposables,
				                   250.0 );

				this.WatchVmValue( SchedulerProvider,
				                   x => x.MediumJogFeedPercentageVm.UserInput.Value,
				                   ( int med ) =>
				                   {
					                   // Same guard and conversion as the low rate, applied to the
					                   // medium slot.
					                   if ( med == ( int ) Math.Round( Model.MediumJogFeedPercentage * 100.0 ) ) return;
					                   Model = new KeyJogConfig( Model.KeyMap,
					                                             Model.LowJogFeedPercentage,
					                                             med * 0.01,
					                                             Model.HighJogFeedPercentage );
				                   },
				                   disposables,
				                   250.0 );

				this.WatchVmValue( SchedulerProvider,
				                   x => x.HighJogFeedPercentageVm.UserInput.Value,
				                   ( int high ) =>
				                   {
					                   // Same guard and conversion as the low rate, applied to the
					                   // high slot.
					                   if ( high == ( int ) Math.Round( Model.HighJogFeedPercentage * 100.0 ) ) return;
					                   Model = new KeyJogConfig( Model.KeyMap,
					                                             Model.LowJogFeedPercentage,
					                                             Model.MediumJogFeedPercentage,
					                                             high * 0.01 );
				                   },
				                   disposables,
				                   250.0 );
			} );
		}

		/// <summary>
		/// Pushes an outside model into the key map editor first, then the base, then the three
		/// boxes.
		/// </summary>
		public override void AssignModel( KeyJogConfig model )
		{
			if ( model == null ) throw new ArgumentNullException( nameof( model ) );

			JogKeyMapVm.AssignModel( model.KeyMap );

			base.AssignModel( model );

			UpdateVmsWithModel( model );
		}

		private void UpdateVmsWithModel( KeyJogConfig model )
		{
			// Returns silently on null; AssignModel throws before it can get here with null.
			if ( model == null ) return;
			// Converts fraction to percent: 0.125 times 100 is 12.5, which Math.Round takes to the
			// even neighbour, 12.
			LowJogFeedPercentageVm.SetValue( ( int ) Math.Round( model.LowJogFeedPercentage * 100.0 ) );
			MediumJogFeedPercentageVm.SetValue( ( int ) Math.Round( model.MediumJogFeedPercentage * 100.0 ) );
			HighJogFeedPercentageVm.SetValue( ( int ) Math.Round( model.HighJogFeedPercentage * 100.0 ) );
		}
	}
}
