/*
 * A three-step wizard window that builds a new Scenario. Step 0 edits the current levels of an
 * ambient in the ambient control, step 1 edits outfalls in the outfall control, and step 2 enables
 * OK. The window owns the Scenario and the selected AmbientCondition and feeds them to the
 * ambient, profile and outfall controls through bindings set in the constructor, so replacing
 * either property reaches all three controls. Next and Prev slide a content strip 800 pixels per
 * step and refresh which buttons are enabled. On OK the scenario is checked and handed to the App,
 * each eligible ambient gets a UDF file written, run through MainWindow.InvokeJetLag and read
 * back, and then the visualizer and outfall controls are refreshed.
 */
namespace telnovel.ui
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Documents;
	using System.Windows.Media;
	using System.Windows.Media.Animation;

	using telnovel.datamodel;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using telnovel.ui.controls;
	using seldetro;
	using System.Windows.Input;

	/// <summary>
	/// Interaction logic for NewDialog.xaml
	/// </summary>
	public partial class NewDialog : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Every binding made in the constructor uses this window as its Source, so they follow
		/// Scenario and AmbCond only through this event.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for the named property and does nothing while no handler is
		/// attached.
		/// </summary>
		public void NotifyPropertyChanged(string info)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		/// <summary>
		/// Stays true until the first arrival at step 1 adds a default outfall, so going back and
		/// forward again does not add a second one.
		/// </summary>
		private bool firstimeinstep2 = true;

		/// <summary>
		/// Current wizard page, kept between 0 and 2; the X translation of ct is always step *
		/// -800.
		/// </summary>
		private int step;

		public NewDialog()
		{
			this.InitializeComponent();

			// Scenario, AmbientIndex and AmbCond are bound separately onto ac, pc and oc, and each
			// target needs its own Binding object.
			var bindingScenario = new Binding("Scenario")
			{
				Source = this,
				Mode = BindingMode.OneWay
			};

			BindingOperations.SetBinding(
				this.ac,
				AmbientControl.ScenarioProperty,
				bindingScenario);

			var bindingScenario2 = new Binding("Scenario")
			{
				Source = this,
				Mode = BindingMode.OneWay
			};

			BindingOperations.SetBinding(
				this.pc,
				ProfileControl.ScenarioProperty,
				bindingScenario2);

			var bindingAmbientIndex = new Binding("AmbientIndex")
			{
				Source = this,
				Mode = BindingMode.OneWay
			};

			BindingOperations.SetBinding(
				this.ac,
				AmbientControl.AmbientIndexProperty,
				bindingAmbientIndex);

			// Two-way, so when the ambient control changes the selected condition, the new value
			// is written back into AmbCond.
			var bindingAmbientCondition = new Binding("AmbCond")
			{
				Source = this,
				Mode = BindingMode.TwoWay
			};

			BindingOperations.SetBinding(
				this.ac,
				AmbientControl.AmbientConditionProperty,
				bindingAmbientCondition);

			var bindingAmbientIndex2 = new Binding("AmbientIndex")
			{
				Source = this,
				Mode = BindingMode.OneWay
			};

			BindingOperations.SetBinding(
				this.pc,
				ProfileControl.AmbientIndexProperty,
				bindingAmbientIndex2);

			var bindingScenario3 = new Binding("Scenario")
			{
				Source = this,
				Mode = BindingMode.OneWay
			};

			BindingOperations.SetBinding(
				this.oc,
				OutfallControl.ScenarioProperty,
				bindingScenario3);

			var bindingAmbientCondition2 = new Binding("AmbCond")
			{
				Source = this,
				Mode = BindingMode.TwoWay
			};

			BindingOperations.SetBinding(
				this.pc,
				ProfileControl.AmbientConditionProperty,
				bindingAmbientCondition2);

			var bindingAmbientCondition3 = new Binding("AmbCond")
			{
				Source = this,
				Mode = BindingMode.TwoWay
			};

			BindingOperations.SetBinding(
				this.oc,
				OutfallControl.AmbientConditionProperty,
				bindingAmbientCondition3);

			// Each help text is an embedded RTF resource whose manifest name is the assembly name,
			// a dot, and a path string read from the application resources.
			var asm = Assembly.GetExecutingAssembly();

			var asmName = asm.GetName().Name;

			var step1Stream = asm.GetManifestResourceStream(asmName + "." + System.Windows.Application.Current.Resources["strStep1Path"]);

			TextRange range1 = new TextRange(
				this.rt1.Document.ContentStart,
				this.rt1.Document.ContentEnd);

			range1.Load(step1Stream, System.Windows.DataFormats.Rtf);

			var step2Stream = asm.GetManifestResourceStream(asmName + "." + System.Windows.Application.Current.Resources["strStep2Path"]);

			TextRange range2 = new TextRange(
			  this.rt2.Document.ContentStart,
			  this.rt2.Document.ContentEnd);

			range2.Load(step2Stream, System.Windows.DataFormats.Rtf);

			var step3Stream = asm.GetManifestResourceStream(asmName + "." + System.Windows.Application.Current.Resources["strStep3.1Path"]);

			TextRange range3 = new TextRange(
				this.rt3.Document.ContentStart,
				this.rt3.Document.ContentEnd);

			range3.Load(step3Stream, System.Windows.DataFormats.Rtf);

			// The starting scenario holds one condition named "#1" with one default ambient built
			// from (0, 0).
			Scenario s = new Scenario();

			// start from creating a default ambient
			Ambient ambient = new Ambient(0, 0);

			// going to find max depth
			ambient.FindMaxDepth();

			var condition = new AmbientCondition();

			condition.Name = "#1";

			condition.Ambients.Add(ambient);

			s.AmbientConditions.Add(condition);

			// Assigned after the bindings exist, so the change notifications push the new scenario
			// and condition into all three controls.
			this.Scenario = s;
			this.AmbCond = condition;

			//V1.7 Hotfix
			ok.IsEnabled = false;
		}

		/// <summary>
		/// Setting it raises no PropertyChanged, so the one-way bindings on ac and pc pick up only
		/// the value present when they resolve.
		/// </summary>
		public int AmbientIndex
		{
			get
			{
				return _ambientindex;
			}
			set
			{
				_ambientindex = value;
			}
		}
		//V1.5.3 Fix (Crash Fix)
		int _ambientindex;

		public Scenario Scenario
		{
			get
			{
				return _scenario;
			}
			set
			{
				_scenario = value;
				// Needed for the ambient, profile and outfall controls to follow a new scenario.
				NotifyPropertyChanged("Scenario");
			}
		}
		//V1.5.3 Fix (Crash Fix)
		Scenario _scenario;

		/// <summary>
		/// The ambient condition currently being edited; its add and delete handlers below replace
		/// it with the condition they return.
		/// </summary>
		public AmbientCondition AmbCond
		{
			get { return this._ambcond; }
			set
			{
				_ambcond = value;
				NotifyPropertyChanged("AmbCond");
			}
		}

		//V1.5.3 Fix (Crash Fix)
		AmbientCondition _ambcond;
		#region Event Functions

		/// <summary>
		/// Function for Canceling New Model Creating.
		/// </summary>
		private void Cancel_Click(
						  object sender,
						  System.Windows.RoutedEventArgs e)
		{
			// Closes without touching the App, so the scenario built here is discarded.
			this.Close();
		}

		/// <summary>
		/// Function for generate default results and finish New Model Creating.
		/// </summary>
		private void OK_Click(
						  object sender,
						  System.Windows.RoutedEventArgs e)
		{
			// The checks below return early and keep the dialog open, so the user can correct the
			// input.
			var app = System.Windows.Application.Current as App;

			// V1.7 Fix for Result -1 matrix in analyze
            if (Scenario.Outfalls.Count == 0)
            {
                // At least one outfall is required before the scenario can be accepted.
                MessageDialog.Show(
                    this,
                    (string)app.Resources["strInputIncomplete"],
                    (string)app.Resources["strMinOutfallMsg"]);

                // do nothing
                return;
            }

            // V1.7 Fix for Density Mode in Temp
            if (Scenario.DensityMode == AmbientDensityMode.SalinityTemperature)
            {
                // In SalinityTemperature mode, every outfall needs a nonzero temperature; the
                // first zero found stops OK.
                foreach(var o in Scenario.Outfalls)
                {
                    if(o.Temperature == 0)
                    {
                        MessageDialog.Show(
                            this,
                            (string)app.Resources["strInputIncomplete"],
                            (string)app.Resources["strOutfallZeroTempWarnMsg"]);

                        // do nothing
                        return;
                    }
                }
            }

			// The first condition of the scenario becomes the selected one, whichever condition
			// AmbCond points at.
			app.TheScenario = this.Scenario;

			app.SelectedAmbientCondition = app.TheScenario.AmbientConditions[0];

			// The app's AmbientIndex must point at an existing ambient. For example, one ambient
			// and index 0 passes because 1 > 0, while index 1 skips all generation.
			if (app.SelectedAmbientCondition != null &&
				 app.SelectedAmbientCondition.Ambients.Count > 0 &&
				 app.SelectedAmbientCondition.Ambients.Count > app.AmbientIndex)
			{
				// AppDataFolder and "Temp" are joined with no separator added here.
				var tempFolder = WorkspaceManager.AppDataFolder + @"Temp";

				if (!Directory.Exists(tempFolder))
				{
					Directory.CreateDirectory(tempFolder);
				}

				var dataFoldersList = new List<String>();

				// Each OK run uses a new GUID-named subfolder, stored on the App as the current
				// temp data folder.
				var outputFolder = tempFolder +
								@"\" +
								Guid.NewGuid().ToString() +
								@"\";

				app.CurrentJetLagTempDataFolder = outputFolder;

				// Only ambients with at least two current levels get a folder and a run; the
				// others are skipped silently.
				foreach (var ambient in app.SelectedAmbientCondition.Ambients)
				{
					if (ambient.Currents.Count >= 2)
					{
						// Each ambient's subfolder is named after its TimeInstance.
						var dataFolder = outputFolder + ambient.TimeInstance.ToString() + @"\";

						Directory.CreateDirectory(dataFolder);

						dataFoldersList.Add(dataFolder);

						var currentUdfFile = dataFolder + StaticSettings.UDFFileName;

						// The ambient's position in the condition is passed to WriteUdfFile to
						// select which ambient is written.
						var currIndex = app.SelectedAmbientCondition.Ambients.IndexOf(ambient);

						app.TheScenario.WriteUdfFile(
											 currentUdfFile,
											 null,
											 currIndex,
											 app.SelectedAmbientCondition
											 );

						// The UDF file is processed first, and only then are the VIS and suspend
						// files in the same folder read back into the scenario.
						MainWindow.InvokeJetLag(currentUdfFile);

						// read VIS files data
						app.TheScenario.ReadVISData(
										dataFolder + StaticSettings.VISDATAFileName,
										dataFolder + StaticSettings.SUSPENDFileName,
										0, false,
										int.MaxValue);
					}
				}

				// The title and first line of a possible depth error report are prepared here,
				// whether or not an error is found.
				string
				reportTitle
				= (string)Application.Current.Resources["strInvalidParameters"];

				string
				reportMessage
				= (string)Application.Current.Resources["strErrorHeight"];

				reportMessage += System.Environment.NewLine;

				string
				reportMessage2 = "";

				// ParameterValidResult returns flags; only the ErrDepth flag is reported here, and
				// any other flag is ignored.
				if (app.TheScenario.ParameterValidResult(
											 0).HasFlag(
																  Scenario.ValidateError.ErrDepth))
				{
					// Each key is a format string whose placeholders 0, 1 and 2 are filled with
					// the localized words for outfall, riser and nozzle, giving one bulleted line
					// per abnormal nozzle.
					foreach (KeyValuePair<string, double> kvp
									 in app.TheScenario.AbnormalDepthNozzles)
					{
						reportMessage2
						= reportMessage2
						+ " * "
						+ string.Format(
							  kvp.Key,
							  Application.Current.Resources["strOutfall"],
							  Application.Current.Resources["strRiser"],
							  Application.Current.Resources["strNozzle"])
							+ System.Environment.NewLine;
					}

					// The error is only shown; processing continues and the dialog still closes
					// afterwards.
					System.Windows.MessageBox.Show(
									   reportMessage + reportMessage2,
									   reportTitle,
									   System.Windows.MessageBoxButton.OK,
									   System.Windows.MessageBoxImage.Error);
				}

				// Jet indices across the scenario are set from the app's AmbientIndex.
				app.TheScenario.RecursiveSetJetIndex(
										app.AmbientIndex);

				/* After adding a VBO management function, preparing for
				 * the VBO update after Sketch_Function is required.
				 * However, the New transaction initially
				 * generates default result data.
				 * At this time, SuppressVBORegen must be false.*/
				var visCtrl
					= seldetro.SELDETROControlBase.GetRunningInstanceOfType(
						   typeof(telnovel.ui.controls.VisualizerControl)
						   )
						as VisualizerControl;

				// With no running visualizer, the VBO rebuilds are skipped; otherwise regeneration
				// is re-enabled before the rebuilds so they take effect.
				if (visCtrl != null)
				{
					visCtrl.SuppressVBORegen = false;

					// VBOManagement
					visCtrl.RecurseRebuildVBOs();

					// ClipPlane
					visCtrl.RegenerateSurfaceClipplaneVBO();
					visCtrl.RegenerateClipplaneVBO();
				}
			}

			// This runs even when the generation block above was skipped, so the outfall control
			// always selects its first outfall before the dialog closes.
			var outfallCtrl
				= seldetro.SELDETROControlBase.GetRunningInstanceOfType(
					   typeof(telnovel.ui.controls.OutfallControl)
					   )
					as OutfallControl;

			if (outfallCtrl != null)
			{
				outfallCtrl.SelectFirstOutfall();
			}

			this.Close();
		}

		/// <summary>
		/// Move to Previous Step in New Model Creating.
		/// </summary>
		private void Prev_Click(
						object sender,
						System.Windows.RoutedEventArgs e)
		{
			// At step 0 nothing moves, but the button states are still refreshed.
			if (this.step > 0)
			{
				Duration duration = new Duration(
							TimeSpan.FromMilliseconds(200));

				// Animates to the previous page; for example, from step 2 the target X is (2 - 1)
				// * -800 = -800.
				DoubleAnimation dblaniX = new DoubleAnimation(
							(this.step - 1) * (-800),
							duration);

				this.ct.BeginAnimation(
							 TranslateTransform.XProperty,
							 dblaniX);

				this.step--;
			}

			// The same enablement rule as in Next_Click: Prev is enabled above step 0, Next below
			// step 2, and OK only at step 2.
			this.prev.IsEnabled = (this.step > 0);
			this.next.IsEnabled = (this.step < 2);
			this.ok.IsEnabled = (this.step == 2);
		}

		/// <summary>
		/// Move to Next Step in New Model Creating.
		/// </summary>
		private void Next_Click(
						object sender,
						System.Windows.RoutedEventArgs e)
		{
			// V1.7 Fix for Ambient with untrusting values
			var app = System.Windows.Application.Current as App;

			// Only leaving step 0 is validated; the later steps move on without checks.
			if (this.step == 0)
			{
				// The ambient being edited is taken from the ambient control's DataContext.
				var thisOne = ac.DataContext as Ambient;

				// V1.5.2 FIx
				if (thisOne.Currents.Count < 2)
				{
					MessageDialog.Show(
						this,
						(string)app.Resources["strInputIncomplete"],
						(string)app.Resources["strMinLevelMsg"]);

					// do nothing
					return;
				}
				else
				{
					// Depths must rise strictly from level to level; for example, 0, 5, 5 stops at
					// the third level because 5 <= 5.
					var prevDepth = thisOne.Currents[0].Depth;

					for (int i = 1; i < thisOne.Currents.Count; i++)
					{
						// V1.3.6.7
						if (thisOne.Currents[i].Depth <= prevDepth)
						{
							MessageDialog.Show(
								this,
								(string)app.Resources["strInputIncomplete"],
								(string)app.Resources["strDepthOrderMsg"]);

							// do nothing
							return;
						}

						// Each pair i - 1, i is checked, so the first level's temperature counts too.
						if ((thisOne.Currents[i - 1].Temperature == 0 || thisOne.Currents[i].Temperature == 0)
						    && ac.Scenario.DensityMode == AmbientDensityMode.SalinityTemperature)
                        {
							MessageDialog.Show(
								this,
								(string)app.Resources["strInputIncomplete"],
								(string)app.Resources["strTempChkMsg"]);

							// do nothing
							return;
						}

						// Each level is compared only with the one before it.
						prevDepth = thisOne.Currents[i].Depth;
					}
				}
			}

			// At step 2 nothing moves, but the checks above and the button refresh still run.
			if (this.step < 2)
			{
				Duration duration = new Duration(
							TimeSpan.FromMilliseconds(200));

				DoubleAnimation dblaniX = new DoubleAnimation(
							(this.step + 1) * (-800),
							duration);

				this.ct.BeginAnimation(
							 TranslateTransform.XProperty,
							 dblaniX);

				this.step++;
			}

			// V1.5.7 Hotfix
			if (this.step == 1 && firstimeinstep2)
			{
				// A default outfall of the currently chosen OutfallType is added with a null
				// sender on the first entry to step 1.
				this.btnAddOutfall_Click(null, null);

				firstimeinstep2 = false;
			}

			this.prev.IsEnabled = (this.step > 0);
			this.next.IsEnabled = (this.step < 2);
			this.ok.IsEnabled = (this.step == 2);
		}
		#endregion

		#region Expanding (Contracting Message)
		/// <summary>
		/// Toggles one help panel's row between the conveyor's full height and 150 pixels. ex1 maps
		/// to h1, ex2 to h2, and any other sender to h3.
		/// </summary>
		private void expand_MouseLeftButtonUp(
						object sender,
						System.Windows.Input.MouseButtonEventArgs e)
		{
			var sd = sender as TextBlock;

			var arrow = sd.Text;

			RowDefinition rd = null;

			if (sd == this.ex1)
			{
				rd = this.h1;
			}
			else if (sd == this.ex2)
			{
				rd = this.h2;
			}
			else
			{
				rd = this.h3;
			}

			// The arrow text records the panel's state: ▼ means collapsed, so clicking expands it
			// and shows ▲.
			if (arrow == "▼")
			{
				rd.Height = new GridLength(
							  this.conveyor.ActualHeight,
							  GridUnitType.Pixel);

				sd.Text = "▲";

				// Nudges the ▲ glyph up to line it up with ▼; collapsing restores a zero margin.
				sd.Margin = new Thickness(0, -3, 0, 0);
			}
			else
			{
				rd.Height = new GridLength(
							  150,
							  GridUnitType.Pixel);

				sd.Text = "▼";

				sd.Margin = new Thickness();
			}
		}
		#endregion


		#region Event Functions for Ambient
		private void btnAddLevel_Click(
						object sender,
						System.Windows.RoutedEventArgs e)
		{
			// Level editing is delegated to the ambient control, which owns the ambient it shows.
			this.ac.AddLevel();
		}

		private void btnDelLevel_Click(
						object sender,
				 System.Windows.RoutedEventArgs e)
		{
			this.ac.DeleteLevel();
		}
		#endregion

		#region Event Functions for Outfall
		/// <summary>
		/// Raises change notification so that bindings on this property, such as
		/// OutfallTypeBorderConvertor, redraw the outfall choice.
		/// </summary>
		public OutfallType OutfallType
		{
			get
			{
				return _outfalltype;
			}
			set
			{
				_outfalltype = value;
				this.NotifyPropertyChanged("OutfallType");
			}
		}

		OutfallType _outfalltype;

		private void RoundOutfall_MouseUp(
				 object sender,
				 MouseButtonEventArgs e)
		{
			// Switching to Rod clears all outfalls and adds a single fresh one; clicking Rod again
			// keeps the existing outfalls.
			if (OutfallType != OutfallType.Rod)
			{
				this.Scenario.Outfalls.Clear();

				OutfallType = OutfallType.Rod;

				this.btnAddOutfall_Click(null, null); //V1.0.3 Update
			}
			else
			{
				OutfallType = OutfallType.Rod;
			}

			var asm = Assembly.GetExecutingAssembly();

			var asmName = asm.GetName().Name;

			// Rod mode shows the step 3.2 help text and hides the add-riser button.
			var step3Stream = asm.GetManifestResourceStream(asmName + "." + System.Windows.Application.Current.Resources["strStep3.2Path"]);

			TextRange range3 = new TextRange(
				this.rt3.Document.ContentStart,
				this.rt3.Document.ContentEnd);

			range3.Load(step3Stream, System.Windows.DataFormats.Rtf);

			this.addriser.Visibility = System.Windows.Visibility.Collapsed;
		}

		private void FlatOutfall_MouseUp(
				 object sender,
				 MouseButtonEventArgs e)
		{
			// Switching to Flat clears all outfalls and adds a single outfall with a riser;
			// clicking Flat again keeps the existing outfalls.
			if (OutfallType != OutfallType.Flat)
			{
				this.Scenario.Outfalls.Clear();

				OutfallType = OutfallType.Flat;

				this.btnAddOutfall_Click(null, null);   //V1.0.3 Update
			}
			else
			{
				OutfallType = OutfallType.Flat;
			}

			var asm = Assembly.GetExecutingAssembly();

			var asmName = asm.GetName().Name;

			// Flat mode restores the step 3.1 help text loaded in the constructor and shows the
			// add-riser button again.
			var step3Stream = asm.GetManifestResourceStream(asmName + "." + System.Windows.Application.Current.Resources["strStep3.1Path"]);

			TextRange range3 = new TextRange(
				this.rt3.Document.ContentStart,
				this.rt3.Document.ContentEnd);

			range3.Load(step3Stream, System.Windows.DataFormats.Rtf);

			this.addriser.Visibility = System.Windows.Visibility.Visible;
		}

		private void btnAddOutfall_Click(
						object sender,
								  System.Windows.RoutedEventArgs e)
		{
			// Flat outfalls are created together with a riser; every other type gets a plain
			// outfall.
			if (OutfallType == OutfallType.Flat)	//V1.0.3 Update
			{
				this.oc.AddOutfallWithRiser(sender);
			}
			else
			{
				this.oc.AddOutfall(sender);
			}
		}

		private void btnAddRiser_Click(
			  object sender,
			  System.Windows.RoutedEventArgs e)
		{
			// This handler and the add-nozzle and delete handlers pass their sender straight to
			// the outfall control.
			this.oc.AddRiser(sender);
		}

		private void btnAddNozzle_Click(
				object sender,
				System.Windows.RoutedEventArgs e)
		{
			this.oc.AddNozzle(sender);
		}

		private void btnDelete_Click(
						object sender,
						System.Windows.RoutedEventArgs e)
		{
			this.oc.DeleteItem(sender);
		}
		#endregion

		#region Event Functions for AmbientCondition
		private void btnAddAmbCond_Click(
						object sender,
						System.Windows.RoutedEventArgs e)
		{
			// The control returns the new condition, or null, in which case the current selection
			// stays.
			var n = this.ac.AddAmbientCondition(
						this.Scenario,
						this.AmbCond);

			if (n != null)
			{
				this.AmbCond = n;
			}
		}

		private void btnDelAmbCond_Click(
						object sender,
						System.Windows.RoutedEventArgs e)
		{
			// After a deletion, the returned condition becomes the selection; null leaves AmbCond
			// unchanged.
			var n = this.ac.DeleteAmbientCondition(
						this.Scenario,
						this.AmbCond);

			if (n != null)
			{
				this.AmbCond = n;
			}
		}
		#endregion
	}

	/// <summary>
	/// Draws a 2-pixel border around the outfall choice that matches the bound type, and no border
	/// around the others.
	/// </summary>
	public class OutfallTypeBorderConvertor : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// One shared converter instance, exposed through Instance for use from XAML.
		/// </summary>
		public static OutfallTypeBorderConvertor instance = new OutfallTypeBorderConvertor();

		public static OutfallTypeBorderConvertor Instance
		{
			get { return instance; }
		}

		public object Convert(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			// The binding source and the ConverterParameter must both be OutfallType values; the
			// XAML passes OutfallType.Flat or OutfallType.Rod as the parameter, and anything
			// else makes these casts throw.
			var thisone = (OutfallType)value;
			var standard = (OutfallType)parameter;

			if (thisone == standard)
			{
				return new System.Windows.Thickness(2);
			}
			else
			{
				return new System.Windows.Thickness(0);
			}
		}

		public object ConvertBack(object value, Type targetType,
		object parameter, CultureInfo culture)
		{
			// Only one-way use is supported; converting back throws.
			throw new NotImplementedException();
		}
	}
}
