using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;

using MigLayout = Net.Miginfocom.Winforms.MigLayout;
using Timer = System.Windows.Forms.Timer;

using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.actions.steps;


using TheArtOfDev.HtmlRenderer.WinForms;
using System.Linq;

/** rôle des classes
 * 
 * VProgress: La fenêtre en elle même, ce qui prend en charge les messages de progression en fonction d'un wijicom existant.
 * ProgressInfos: élément ayant un équivalent dans la fenetre VProgress (un composant UI VProgressionElement). Représente une action C30
 * ProgressInfoElement: élément représenté par le composant UI mais qui ne correspond pas nécessairement à une action C30
 *    Peut correspondre à une étape d'une ProgressInfos mais annonce le même type d'information dans la fenêtre. Par exemple connexion au réseau
 * 
 * VProgressionElement: Composant UI représentant un "grand" élément de progression: il a un état, un titre, une barre de progression et par la suite un timer, un element de langue sélectionnée
 *   il peut être subdivié en plusieurs ProgressInfoElement lesquels vont fabriquer les variations de la barre de progression.
 *   les instances sont créées soit par VProgress (dans createUi) soit par le C30Processor (qui crée sa propre liste de VProgressionElement que va ensuite caster en ProgressInfos)
 */
namespace com.zalrenex.welrilio.view.Forms.SpecificControls {
	public partial class VProgress:Form, IStateChangeListener, IMessageChangeListener, IProgressChangeListener {

		public class ActionParametersForFirmware {
			protected CDevice _model;
			protected decimal _firmware;

			public ActionParametersForFirmware(CDevice model, decimal firmwareVersion) {
				_model = model;
				_firmware = firmwareVersion;
			}

			/// <summary>
			/// Gives a deferred getter, so the upgrade parameters are only built when the action is
			/// launched.
			/// </summary>
			public Fun<IActionParameters> getActionParametersGetter() {
				return getActionParameters;
			}

			private IActionParameters getActionParameters() {
				return _model.getUpgradeConfigAction(_firmware);
			}
		}

		public interface ProgressInfosOnEnd {
			/** <summary> renvoit la liste des actions à suivre ou null si l'on doit arreter la progression</summary>
			 * <return>retourne rien ou un groupe d'actions à lancer en cas d'erreur malheureuse. L'affichage précédent est remplacé. </return>
			 * <para>key : l'affichage doit-il s'arrêter ?</para>
			 * <para>value 1 : commentaire à afficher </para>
			 * <para>value 2 : la nouvelle liste d'actions à lancer automatiquement</para>
			 * */
			Triplet<bool, string, ProgressInfos> stopOrBranchOnActionEnd(object result, ProgressInfos action);
			
		}

		/** <summary>
		 * List of info elements, to be hooked to its corresponding action (or to a special one "warn", "error" etc
		 * the same element can feed different generic UI elements in the progression window VProgressionElement
		 * its ToString value corresponds to dialog title
		 * </summary>
		 * */
		public partial class ProgressInfos {
			private bool _autoLaunch;
			private ProgressInfosOnEnd _onEnd;

			protected List<ProgressInfoElement> _elements = new List<ProgressInfoElement>();
			private IActionParameters _actionParameters;
			
			//alternative : action is done on the fly
			private Fun<IActionParameters> _actionParametersGetter;

			//list of integers marking start and end of steps belonging to an element, considered here as a row
			protected StepsManager _stepManager;
			private List<int>[] _matches;

			private List<StepInfos> _stepsCache;
			
			public ProgressInfos(IActionParameters action, Fun<IActionParameters> actionParametersGetter, bool autoLaunch, ProgressInfosOnEnd onEnd) {
				_actionParameters = action;
				_actionParametersGetter = actionParametersGetter;
				_autoLaunch = autoLaunch;
				_onEnd = onEnd;
			}

			public bool isAutoLaunch() {
				return _autoLaunch;
			}

			/// <summary>
			/// A container without an end handler returns a result whose Key is false, which lets
			/// the dialog fall through to the next ProgressInfos in the list.
			/// </summary>
			public Triplet<bool, string, ProgressInfos> treatResult(object result) {
				if (_onEnd == null) {
					return new Triplet<bool, string, ProgressInfos>(false, null, null);
				} else {
					return _onEnd.stopOrBranchOnActionEnd(result, this);
				}
			}

			/** 
			 * <summary>
			 * Get the IActionParameters classes
			 * useful for fast computation. Obviously can NOT be changed during the life of this process. 
			 * (ex. calculate the current firmware)
			 * </summary>
			 * <remarks>In the case of an Action Group, the action group MUST NOT expose it previous step information (steps are thus fresh) </remarks>
			 * <remarks>In the case of multi parametrization (future for plugin version among other things)
			 * the flow steps must be , for the same element:
			 * 1 action
			 * many times the same series steps </remarks>
			 * 
			*/
			public IActionParameters getActionParameters(bool reget) {
				// Returns null when neither the stored parameters nor a getter are available, and
				// callers such as ToString handle that.
				if (_actionParameters == null) {
					if(_actionParametersGetter != null) {
						_actionParameters = _actionParametersGetter();
					}
					// Without stored parameters, the cached table is cleared even when no getter
					// exists. The next getElementsMatches call then rebuilds it.
					_stepManager = null;
					_matches = null;
				}else if(reget) {
					if (_actionParametersGetter != null) {
						_actionParameters = _actionParametersGetter();
						_stepManager = null;
						_matches = null;
					}
				}
				return _actionParameters;
			}

			/** <summary>steps of an action made from the action parameters (none without parameters), kept until getActionParameters fetches new parameters</summary> */
			protected StepsManager getStepManager() {
				if (_stepManager == null) {
					IActionParameters parameters = getActionParameters(false);
					IExtendedAction action = parameters?.getNewAction();
					if (action != null) {
						action.WijiCom = CommunicationManager.Instance.getCurrentWijiCom();
						action.setParameters(parameters);
					}
					_stepManager = (action as ExtendedAction)?.getStepManager() ?? new StepsManager(null, new List<StepInfos>());
				}
				return _stepManager;
			}

			public ProgressInfos addElement(string title, bool useCountDown, bool optional, params string[] stepsNames) {
				_elements.Add(new ProgressInfoElement(this, _elements.Count, title, useCountDown, optional, stepsNames));
				return this;
			}

			public List<ProgressInfoElement> getElements() {
				return _elements;
			}

			/** <summary>cached list of matches between user interface and current steps</summary> */
			protected List<int>[] getElementsMatches() {
				// The table is built lazily and dropped whenever getActionParameters fetches new
				// parameters, so it always reflects the current step manager.
				if (_matches == null) {
					//create a matching table by scanning steps and setting the right element to them
					List<int>[] res = new List<int>[_elements.Count];
					_stepsCache = getStepManager().getSteps();

					//rem: InsideStartStart step may ends while "START_START" element, but in wifi flow, it is the EspResetCause step
					//who determines which wifi action to run
					int missingElements = -1;
					int c = 0;
					int countingStep = 0;
					// Walks the steps once in order, assigning each step index to an element row
					// c. Rows only move forward, so elements must be declared in the same order as
					// the steps they cover.
					for (; countingStep < _stepsCache.Count; ) {
						bool consume = true;
						// Moves on to the next element only when the current row already holds at
						// least as many steps as it declares names and the next element claims
						// this step. A row can therefore absorb repeated steps beyond its declared
						// count.
						if (c + 1 < _elements.Count &&  res[c] != null && res[c].Count >= _elements[c].getActionNames().Length && _elements[c+1].match(_stepsCache[countingStep].getActionName())) {
							consume = false;
						}
						if (!consume) {
							// Advancing happens without consuming the step, so the same step is
							// then added to the new current element below.
							c++;
						} else if (missingElements >= 0 && _elements[c].isOptional() && !_elements[c].match(_stepsCache[countingStep].getActionName())) {
							//will the previous element require an action to be done first? 
							//loop the index back and mark all the uncounted ones the same way
							for (int i = missingElements; i < c; i++) {
								if (res[i] == null) {
									res[i] = new List<int>();
								}
								res[i].Add(countingStep);
							}
						}
						// Remembers the last mandatory element seen, so the back-marking above
						// starts from it.
						if (!_elements[c].isOptional()) {
							missingElements = c;
						}
						// Every step lands in some row. The last element takes all remaining
						// steps, because c never passes _elements.Count - 1.
						if (res[c] == null) {
							res[c] = new List<int>();
						}
						res[c].Add(countingStep);
						countingStep++;
					}
					_matches = res;
				}
				return _matches;
			}

			public List<StepInfos> getSteps(ProgressInfoElement element) {
				return getSteps(_elements.IndexOf(element));
			}

			public List<StepInfos> getSteps(int elementIndex) {
				List<StepInfos> res = new List<StepInfos>();
				List<int>[] elementMatches = getElementsMatches();
				if (elementIndex >= 0 && elementMatches != null) {
					if (elementMatches.Length > elementIndex) {
						List<int> rows = elementMatches[elementIndex];
						if (rows != null) {
							for (int r = 0; r < rows.Count; r++) {
								res.Add(_stepsCache[rows[r]]);
							}
						}
					}
				}
				return res;
			}

			public ProgressInfoElement getElement(ProgressInfoElement startsWith, string stepName) {
				// The search starts at the given element only when it belongs to this container.
				// Otherwise it scans from the first element.
				int searchStartIndex = startsWith == null ? 0 : 
									(startsWith.getParent() == this ? startsWith.getParentIndex() : 0)
									;
				for(int i = searchStartIndex; i < _elements.Count; ++i) {
					// Matches on the real step names taken from the step manager, not on the
					// declared names.
					if(_elements[i].hasRealStep(stepName)) {
						return _elements[i];
					}
				}
				return null;
			}

			public override string ToString() {
				if (getActionParameters(false) != null) {
					return getActionParameters(false).getName();
				} else {
					return "null";
				}
			}
		}

		/** <summary>a ProgressInfos is a container of VProgressionElements, one per step.
		 * depending on the type of step being done, and the percent completion, the progression bar is updated
		 * </summary></remarks> */
		public class ProgressInfoElement {
			private ProgressInfos _parent;
			private int _parentIndex;
			private string _title;

			//list of integers marking start and end of steps belonging to an element, considered here as a row
			private string[] _actionNames;
			private bool[] _actionNamesGeneric;

			private bool _useCountDown;
			private bool _optional;
			private double[] _actionPercent;
			private string[] _realSteps;

			public ProgressInfoElement(ProgressInfos parent, int parentIndex, string title, bool useCountDown, bool optional, params string[] stepsNames) {
				_parent = parent;
				_parentIndex = parentIndex;
				_title = title;
				_useCountDown = useCountDown;
				_actionNames = stepsNames;

				_optional = optional;
				
				//naming action, replace identical actions by generic steps
				_actionNamesGeneric = new bool[_actionNames.Length];
				for (int i = 0; i < _actionNames.Length; ++i) {
					// A trailing asterisk marks a name as a prefix. The asterisk is stripped here,
					// and indexOfStep then matches any step name starting with the rest. The
					// caller's array is modified in place.
					if (_actionNames[i].EndsWith("*")) {
						_actionNamesGeneric[i] = true;
						_actionNames[i] = _actionNames[i].Substring(0, _actionNames[i].Length - 1); 
					}else {
						_actionNamesGeneric[i] = false;
					}
				}
			}

			public string getTitle() {
				return _title;
			}

			public ProgressInfos getParent() {
				return _parent;
			}

			public int getParentIndex() {
				return _parentIndex;
			}

			public bool isOptional() {
				return _optional;
			}

			public string[] getActionNames() {
				return _actionNames;
			}


			/** <summary>in inactive state</summary> */
			private VProgressionElement _ui;

			public VProgressionElement getUi() {
				return this._ui;
			}

			public ProgressInfoElement setUi(VProgressionElement ui) {
				this._ui = ui;
				return this;
			}

			public int getCountDownValue() {
				if (_useCountDown) {
					// The countdown is the total time of the steps currently matched to this
					// element, so it depends on the action parameters being resolved.
					return StepInfos.getTime(_parent.getSteps(this));
				}
				return 0;
			}

			public void fillRealSteps() {
				List<StepInfos> steps = _parent.getSteps(this);

				//fill each step display ratio according to time spent on it
				_actionPercent = new double[steps.Count];
				_realSteps = new string[steps.Count];
				double total = 0;
				for (int i = 0; i < _actionPercent.Length; i++) {
					_actionPercent[i] = steps[i].getUsedPercents();
					_realSteps[i] = steps[i].getActionName();
					total += _actionPercent[i];
				}
				for (int i = 0; i < _actionPercent.Length; ++i) {
					// Normalises the step weights so they sum to 100. For example, weights 10, 30
					// and 60 stay 10, 30 and 60, while weights 1 and 3 become 25 and 75. A total
					// of zero gives NaN weights.
					_actionPercent[i] = 100.0 / total * _actionPercent[i];
				}
				
			}

			/** <summary>opertor element in steps, for optional with multiple declaration</summary> */
			public bool match(string name) {
				return indexOfStep(name) >= 0;
			}

			public int indexOfStep(string name) {
				for (int i = 0; i < _actionNames.Length; i++) {
					//exact compare, not starting with
					if (name.Equals(_actionNames[i])) {
						return i;
					}
					if (_actionNamesGeneric[i]) {
						if (name.StartsWith(_actionNames[i])) {
							return i;
						}
					}
				}
				return -1;
			}

			public bool hasRealStep(string step) {
				// Real steps are filled on first use from the current match table. If the
				// parameters are re-fetched later, the array is not recomputed.
				if (_realSteps == null) {
					fillRealSteps();
				}
				return Array.IndexOf(_realSteps, step) >= 0;
			}

			public int convertPercent(string step, int percent) {
				if (_realSteps == null) {
					fillRealSteps();
				}
				int index = Array.IndexOf(_realSteps, step);
				//receive notification that current step is ongoing, but the element is not actually handling it.
				//does the barre correspond to an already completed step?
				if (index < 0) {
					// A step the element does not handle reports 0 rather than moving the bar.
					return 0;
				} else {
					if (_realSteps.Length == 1) {
						//stepsName count is one, and you're here: that means current action match the element.
						return percent;
					} else {
						// 1 -3 percent exception on finish (empty log files for instance)
						// below -> 0 in order to preserve the previous value of the progress bar
						double pr = 0;
						for (int i = 0; i < index; i++) {
							pr += _actionPercent[i];
						}
						// The element percent is the sum of the weights of completed steps plus
						// the fraction of the current step. With weights 25 and 75, step index 1
						// at 40% gives 25 + 30 = 55.
						pr += _actionPercent[index] * percent / 100;
						// Values under 1 are reported as 0, and values over 99 as 100, so the bar
						// never sits at 99% once the work is almost done.
						if (pr < 1) { //empty files, containing < 1% do not inform about any progress. At this point, we revert to previous step's progress (39 on config files, and 'index' went to zero)
							pr = 0;
						} else if (pr > 99) {
							pr = 100;
						}
						return (int)(Math.Round(pr));
					}
				}
			}

			public override string ToString() {
				return _title;
			}
		}

		private System.Windows.Forms.Button _btnValidate;
		private Localizer.Localizer localizer1;
		private System.ComponentModel.IContainer components;
		private LittleButton _btnCancelAction;
		private System.Windows.Forms.ProgressBar _pgTotal;
		private System.Windows.Forms.Timer timer1;
		private MigLayout migLayout1;
		private MigLayout migLayout2;
		private HtmlPanel _label;
		private System.Windows.Forms.Button _btnRetry;
		private LittleButton _btnLaunch;

		protected string _waitedSensor;
		protected List<ProgressInfos> _elements;
		private ProgressInfoElement _current;
		private DateTime _firstLaunch;
		private IActionParameters _launchedAction;
		private bool _running;
		protected string _textOnEndSuccess;
		protected int _firstActionLaunchedAt;
		protected bool _previousVisible;

		/** <summary> Constructor vide</summary> */
		public VProgress() {
			_firstLaunch = DateTime.Now;

			InitializeComponent();
			_pgTotal.Visible = false;
			_btnLaunch.Visible = false;
			_btnCancelAction.Visible = false;

			localizer1.ResourceManager = TranslationManager.Default;
			_btnRetry.Text = TranslationManager.Default.t("VSimpleWaitingBox_Button_Relaunch");
			_btnCancelAction.Text = TranslationManager.Default.t("Base_Cancel");
			_btnValidate.Text = TranslationManager.Default.t("Base_Close");
			timer1.Tick += timer1_Tick;


			migLayout1.SizeChanged += migLayout1_SizeChanged;
			resetInfoText();
		}

		private void migLayout1_SizeChanged(object sender, EventArgs args) {
			Size current = ClientSize;
			int width = Math.Max(migLayout1.Width, migLayout2.Width);
			int height = migLayout1.Height + migLayout2.Height;
			Size target = new Size(width, height);
			// The window only grows, by whatever the two layouts need beyond the client area. It
			// never shrinks.
			if (target.Height > current.Height || target.Width > current.Width) {
				//on va etre plus grand, indiquons le (sans couper les bords hein)
				int growWidth = target.Width - current.Width;
				int growHeight = target.Height - current.Height;
				if (growHeight < 0) {
					growHeight = 0;
				}
				if (growWidth < 0) {
					growWidth = 0;
				}
				Size = new Size(Width + growWidth, Height + growHeight);
			}
		}

		private void timer1_Tick(object sender, EventArgs e) {
			IActionParameters action = _launchedAction;
			if (action != null) {
				if (_running) {
					if (_current != null) {
						if (_current.getUi() != null) {
							_current.getUi().OnTick();
						}
					}
				}
			}
		}

		/**
		 * Necessary because Form initialize does not constitute all the list at once
		 * */
		public VProgress setValues(string sn, string title, string text, string launchButtonText, string textOnEndSuccess, List<ProgressInfos>elements) {
			_waitedSensor = sn;
			_textOnEndSuccess = textOnEndSuccess;
			this.Text = title;
			setText(text);
			if (launchButtonText != null && launchButtonText.Length > 0) {
				_btnLaunch.Text = launchButtonText;
				_btnLaunch.Visible = true;
				_pgTotal.Visible = false;
			} else {
				_btnLaunch.Visible = false;
				_pgTotal.Visible = true;
			}
			_elements = elements;
			resetInfoText();
			createUi();
			return this;
		}

		/***
		 * adding specific information that may be remain displayed
		 * */
		public VProgress setText(string text) {
			if(text == null) {
				text = "";
			}
			_label.Text = text;
			_label.Visible = text.Length > 0;
			_label.BringToFront();
			return this;
		}

		private HtmlPanel _lblResume;
		public VProgress setResumeText(string text) {
			if (text == null) {
				text = "";
			}
			if (_lblResume == null) {
				_lblResume = new HtmlPanel();
				// The summary panel is placed in row 100 so that it sits below the element rows,
				// which are numbered from 0.
				migLayout2.add(_lblResume, "growx,cell 0 " + 100);
			}
			_lblResume.Text = text;
			_lblResume.Visible = text.Length > 0;
			_lblResume.BringToFront();
			return this;
		}

		/** <summary>
		 * create dynamically the different components within the migLayout, and hook them to each other for future actualization
		 * should be overwriten, but in this case you don"t need the List<Action>com classes
		 * </summary>
		 * */
		public void createUi() {
			int index = 0;
			foreach (ProgressInfos action in _elements) {
				//in action parameters, there can be several implementation of the same action class
				//the first one to match the current step copies its steps to the refering VProgressionElement
				foreach (ProgressInfoElement element in action.getElements()) {
					// The first element created becomes current until something is launched.
					if (_current == null) _current = element;

					VProgressionElement v = new VProgressionElement();
					v.setState(VProgressionElement.State.inactive);
					v.setTitle(element.getTitle());
					v.updateRetryText(_btnRetry.Text);
					v.setCountDown(element.getCountDownValue());
					v.ClickRetry += v_ClickRetry;
					if (element.isOptional()) {
						v.Visible = false;
					}

					element.setUi(v);
					v.Tag = element;
					// Rows are laid out in creation order, one cell per element across all
					// containers.
					migLayout2.add(v, "growx,cell 0 " + (index));
					index++;
				}
			}
		}

		public void setUiToState(ProgressInfoElement from, ProgressInfoElement to, VProgressionElement.State state) {
			bool start = from == null;

			foreach (ProgressInfos action in _elements) {
				//in action parameters, there can be several implementation of the same action class
				//the first one to match the current step copies its steps to the refering VProgressionElement
				foreach (ProgressInfoElement element in action.getElements()) {
					// "to" is exclusive: processing stops before it, across all containers.
					if (to != null && to == element) {
						return;
					}
					// Elements before "from" are left untouched. A null "from" applies the state
					// from the very first element.
					if (!start && element == from) {
						start = true;
					}
					if (start) {
						element.getUi().setState(state);
						// Optional rows appear on running, warn or error, and hide again when
						// reset to inactive. Done leaves their visibility unchanged.
						if (element.isOptional()) {
							if (state == VProgressionElement.State.error ||
								state == VProgressionElement.State.warn ||
								state == VProgressionElement.State.running
								) {
								element.getUi().Visible = true;
							} else if (state == VProgressionElement.State.inactive) {
								element.getUi().Visible = false;
							}
						}
					}
				}
			}
		}

		protected void updateProgress(IActionParameters action, string stepName, int stepProgress) {
			//find target ui element among all elements
			ProgressInfoElement target = _current;
			if (_current != null) {
				bool noFilter = string.IsNullOrEmpty(stepName);
				if (noFilter) {
					return;
				}
				target = null; //do not target any

				// The current element keeps the progress only if it really handles the step and
				// belongs to the launched action.
				if (_current.hasRealStep(stepName) && _current.getParent().getActionParameters(false) == action) {
					target = _current;
				} else {
					if(_current.getParent().getActionParameters(false) == action) {
						// Next it searches forward within the same container, starting at the
						// current element, so progress never moves backward.
						target = _current.getParent().getElement(_current, stepName);
					}
					if(target == null) {
						//perhaps would refind this element by searching from 0
						for (int i = _elements.IndexOf(_current.getParent())+1; i < _elements.Count; i++) {
							if (_elements[i].getActionParameters(false) == action) {
								target = _elements[i].getElement(null, stepName);
							}
							if (target != null) {
								break;
							}
						}
					}
				}
				if (target != null) {
					int percent = target.convertPercent(stepName, stepProgress);

					target.getUi().updateProgress(stepName, percent);

					//now it's running - A little bit random event marking if an error happened
					if (target.isOptional() && !target.getUi().Visible) {
						target.getUi().Visible = true;
					}

					//does the progress correspond to the next element? mark it finished + update its state
					if (target != _current) {
						setUiToState(_current, target, VProgressionElement.State.done);
						_current = target;
						target.getUi().setState(VProgressionElement.State.running);
					}
				}
			}
		}

		protected void updateInfoText() {
			if (this.InvokeRequired) {
				this.Invoke(new Act(updateInfoText));
				return;
			}
		}
	
		protected void resetInfoText() {
			if (this.InvokeRequired) {
				this.Invoke(new Act(resetInfoText));
				return;
			}
		}
		
		/* -----------------------------> FENETRE <------------------------------ */

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this._btnValidate = new System.Windows.Forms.Button();
			this._pgTotal = new System.Windows.Forms.ProgressBar();
			this._btnCancelAction = new LittleButton();
			this.localizer1 = new Localizer.Localizer(this.components);
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.migLayout1 = new global::Net.Miginfocom.Winforms.MigLayout();
			this._btnRetry = new global::System.Windows.Forms.Button();
			this._btnLaunch = new LittleButton();
			this.migLayout2 = new global::Net.Miginfocom.Winforms.MigLayout();
			this._label = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.migLayout1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _btnValidate
			// 
			this._btnValidate.AutoSize = true;
			this._btnValidate.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.migLayout1.SetControlConstraints(this._btnValidate, "cell 3 0");
			this._btnValidate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._btnValidate.Location = new System.Drawing.Point(727, 3);
			this._btnValidate.Name = "_btnValidate";
			this.localizer1.SetProperty(this._btnValidate, "Text");
			this.localizer1.SetResourceID(this._btnValidate, null);
			this._btnValidate.Size = new System.Drawing.Size(48, 23);
			this._btnValidate.TabIndex = 0;
			this._btnValidate.Text = "Close";
			this._btnValidate.TextImageRelation = global::System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnValidate.UseVisualStyleBackColor = true;
			this._btnValidate.Click += new System.EventHandler(this.cancel_Click);
			// 
			// _pgTotal
			// 
			this.migLayout1.SetControlConstraints(this._pgTotal, "cell 0 0,growx");
			this._pgTotal.Location = new System.Drawing.Point(3, 6);
			this._pgTotal.Margin = new global::System.Windows.Forms.Padding(3, 6, 3, 3);
			this._pgTotal.MaximumSize = new System.Drawing.Size(600, 18);
			this._pgTotal.MinimumSize = new System.Drawing.Size(50, 18);
			this._pgTotal.Name = "_pgTotal";
			this.localizer1.SetProperty(this._pgTotal, null);
			this.localizer1.SetResourceID(this._pgTotal, null);
			this._pgTotal.Size = new System.Drawing.Size(514, 18);
			this._pgTotal.Style = global::System.Windows.Forms.ProgressBarStyle.Continuous;
			this._pgTotal.TabIndex = 7;
			this._pgTotal.Visible = false;
			// 
			// _btnCancelAction
			// 
			this._btnCancelAction.AutoSize = true;
			this._btnCancelAction.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.migLayout1.SetControlConstraints(this._btnCancelAction, "cell 1 0");
			this._btnCancelAction.ImageAlign = global::System.Drawing.ContentAlignment.MiddleLeft;
			this._btnCancelAction.Location = new System.Drawing.Point(595, 3);
			this._btnCancelAction.Name = "_btnCancelAction";
			this.localizer1.SetProperty(this._btnCancelAction, "Text");
			this.localizer1.SetResourceID(this._btnCancelAction, null);
			this._btnCancelAction.Size = new System.Drawing.Size(50, 23);
			this._btnCancelAction.TabIndex = 13;
			this._btnCancelAction.Text = "Cancel";
			this._btnCancelAction.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnCancelAction.UseVisualStyleBackColor = true;
			this._btnCancelAction.Click += new System.EventHandler(this._btnCancelAction_Click);
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "933";
			// 
			// timer1
			// 
			this.localizer1.SetProperty(this.timer1, null);
			this.localizer1.SetResourceID(this.timer1, null);
			// 
			// migLayout1
			// 
			this.migLayout1.AutoSize = true;
			this.migLayout1.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.migLayout1.BorderColor = System.Drawing.Color.Black;
			this.migLayout1.BorderSize = 1;
			this.migLayout1.BorderStyle = global::System.Windows.Forms.ButtonBorderStyle.None;
			this.migLayout1.ColumnConstraints = "0[al left, grow]10[al right, min!]5[al right min]5[al right min]";
			this.migLayout1.Controls.Add(this._btnRetry);
			this.migLayout1.Controls.Add(this._pgTotal);
			this.migLayout1.Controls.Add(this._btnValidate);
			this.migLayout1.Controls.Add(this._btnLaunch);
			this.migLayout1.Controls.Add(this._btnCancelAction);
			this.migLayout1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.migLayout1.LayoutConstraints = "hidemode 1, gap 0,ins 0, nocache";
			this.migLayout1.Location = new System.Drawing.Point(0, 429);
			this.migLayout1.MinimumSize = new System.Drawing.Size(778, 29);
			this.migLayout1.Name = "migLayout1";
			this.localizer1.SetProperty(this.migLayout1, null);
			this.localizer1.SetResourceID(this.migLayout1, null);
			this.migLayout1.RowConstraints = "[al top, min!]";
			this.migLayout1.Size = new System.Drawing.Size(778, 29);
			this.migLayout1.TabIndex = 5;
			// 
			// _btnRetry
			// 
			this._btnRetry.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right)));
			this._btnRetry.AutoSize = true;
			this.migLayout1.SetControlConstraints(this._btnRetry, "cell 2 0");
			this._btnRetry.Location = new System.Drawing.Point(656, 3);
			this._btnRetry.MinimumSize = new System.Drawing.Size(60, 0);
			this._btnRetry.Name = "_btnRetry";
			this.localizer1.SetProperty(this._btnRetry, null);
			this.localizer1.SetResourceID(this._btnRetry, "VSimpleWaitingBox_Button_Relaunch");
			this._btnRetry.Size = new System.Drawing.Size(60, 23);
			this._btnRetry.TabIndex = 14;
			this._btnRetry.Text = "relancer";
			this._btnRetry.UseVisualStyleBackColor = true;
			this._btnRetry.Visible = false;
			this._btnRetry.Click += new System.EventHandler(this.v_ClickRetry);
			// 
			// _btnLaunch
			// 
			this._btnLaunch.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.migLayout1.SetControlConstraints(this._btnLaunch, "cell 0 0, growx");
			this._btnLaunch.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._btnLaunch.ImageAlign = global::System.Drawing.ContentAlignment.MiddleLeft;
			this._btnLaunch.Location = new System.Drawing.Point(520, 3);
			this._btnLaunch.Name = "_btnLaunch";
			this.localizer1.SetProperty(this._btnLaunch, "Text");
			this.localizer1.SetResourceID(this._btnLaunch, null);
			this._btnLaunch.Size = new System.Drawing.Size(59, 23);
			this._btnLaunch.TabIndex = 13;
			this._btnLaunch.Text = "Launch";
			this._btnLaunch.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnLaunch.UseVisualStyleBackColor = true;
			this._btnLaunch.Visible = false;
			this._btnLaunch.Click += new System.EventHandler(this.btnLaunch_Click);
			// 
			// migLayout2
			// 
			this.migLayout2.BorderColor = System.Drawing.Color.Black;
			this.migLayout2.BorderSize = 1;
			this.migLayout2.BorderStyle = global::System.Windows.Forms.ButtonBorderStyle.None;
			this.migLayout2.ColumnConstraints = "5[al left, grow]5";
			this.migLayout2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.migLayout2.LayoutConstraints = "hidemode 1, gap 0,ins 0, nocache";
			this.migLayout2.Location = new System.Drawing.Point(0, 0);
			this.migLayout2.MinimumSize = new System.Drawing.Size(10, 10);
			this.migLayout2.Name = "migLayout2";
			this.localizer1.SetProperty(this.migLayout2, null);
			this.localizer1.SetResourceID(this.migLayout2, null);
			this.migLayout2.RowConstraints = "5[al top, min!]5";
			this.migLayout2.Size = new System.Drawing.Size(762, 429);
			this.migLayout2.TabIndex = 6;
			// 
			// _label
			// 
			this._label.AutoScroll = true;
			this._label.BackColor = System.Drawing.SystemColors.Control;
			this._label.BaseStylesheet = null;
			this._label.Dock = System.Windows.Forms.DockStyle.Fill;
			this._label.Location = new System.Drawing.Point(0, 0);
			this._label.Name = "_label";
			this.localizer1.SetProperty(this._label, null);
			this.localizer1.SetResourceID(this._label, null);
			this._label.Size = new System.Drawing.Size(762, 429);
			this._label.TabIndex = 7;
			this._label.Text = null;
			this._label.Visible = false;
			// 
			// VProgress
			// 
			this.ClientSize = new System.Drawing.Size(762, 458);
			this.Controls.Add(this._label);
			this.Controls.Add(this.migLayout2);
			this.Controls.Add(this.migLayout1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 390);
			this.Name = "VProgress";
			this.localizer1.SetProperty(this, "Text");
			this.localizer1.SetResourceID(this, null);
			this.Text = "Firmware update";
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			this.migLayout1.ResumeLayout(false);
			this.migLayout1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		
		private void cancel_Click(object sender, EventArgs e) {
			Doublet<bool, string> ar = _asyncResult;
			if (ar != null) {
				_asyncResult.Key = false;
				_asyncResult.Value = "close";
			}
			this.DialogResult = DialogResult.Cancel;
			this.Hide();
		}

		protected void LaunchAction(ProgressInfos action) {
			_canceled = false;
			WijiCom wijiCom = CommunicationManager.Instance.getBestWijiCom(_waitedSensor);
			CommunicationManager.Instance.addStateChangeListener(this);
			CommunicationManager.Instance.addProgressChangeListener(this);
			CommunicationManager.Instance.addMessageChangeListener(this);

			// Always re-fetches the parameters so the steps are fresh. This also clears the cached
			// step matches.
			IActionParameters actionParameters = action.getActionParameters(true);
			_current = action.getElements()[0];

			// Resets every element from the first element of this container onwards to inactive
			// before showing it as running.
			setUiToState(_current, null, VProgressionElement.State.inactive);
			_current.getUi().setState(VProgressionElement.State.running);
			if (_current.isOptional()) {
				_current.getUi().Visible = true;
			}

			timer1.Start();
			// Set after the UI reset. Events are compared against this reference, so earlier
			// actions stop updating the dialog.
			_launchedAction = actionParameters;

			ControllerServices.getInstance().GetSimpleWaitingBox().Suspend();

			// The first launch time is kept across retries and follow-up launches, so the elapsed
			// time covers the whole chain.
			if (_firstActionLaunchedAt == 0) {//quick fix, to prevent user workflow back to production preventing logedit close (as stop is not called as easily)
				_firstActionLaunchedAt = Environment.TickCount;
			}
			CommunicationServices.getInstance().LaunchAction(actionParameters, _waitedSensor, false);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			if (!this.Disposing) {
				Doublet<bool, string> ar = _asyncResult;
				if (ar != null) {
					_asyncResult.Key = false;
					_asyncResult.Value = "close";
				}
				// Closing is turned into hiding; shown as a dialog, closing ends it (a dialog is not
				// disposed on closing). The command is cancelled and the listeners are removed, so
				// the form can be shown again.
				e.Cancel = !Modal;
				try {
					CommunicationManager.Instance.getCurrentWijiCom().CancelCurrentCommand();
				} catch (Exception) { }

				CommunicationManager.Instance.removeStateChangeListener(this);
				CommunicationManager.Instance.removeProgressChangeListener(this);
				CommunicationManager.Instance.removeMessageChangeListener(this);

				ControllerServices.getInstance().GetSimpleWaitingBox().Resume();
				this.Hide();
			}
		}

		public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result) {
			if (this.InvokeRequired) {
				this.Invoke(new Act<WijiCom, ISensorLinkInfo, IActionParameters, ActionState, object>(StateChanged), new object[] { com, sensor, action, state, result });
				return;
			}
			com.getCurrentStepManager();
			try {
				// Only events for the launched action and the waited sensor, either as access
				// point or as the reporting sensor, are handled. Other actions on the shared
				// manager are ignored.
				if (action == _launchedAction) { //may happen during graph, and first action launch, unfortunately
					if (((com.getAccessPointSn() == _waitedSensor) || (sensor != null && sensor.SensorName == _waitedSensor))) { //the action group maybe rouned on another wijicom. Maybe identify wijiCom, there
						if (CommunicationManager.IsActionEnded(state)) { //update main progress bar
							if (state == ActionState.Aborted) {
								_current.getUi().setState(VProgressionElement.State.warn);//take progress explanation from last step
								if (_current.isOptional()) {
									_current.getUi().Visible = true;
								}
								_btnRetry.Visible = true;
								_current.getUi().updateProgress(TranslationManager.Default.t("VProgress_AbortedByUser"), -1);
								_btnRetry.Enabled = true;
							} else if (CommunicationManager.IsActionError(state)) {
								_current.getUi().setState(VProgressionElement.State.error);
								if (_current.isOptional()) {//take progress explanation from last step
									_current.getUi().Visible = true;
								}
								string progressInformation = TranslationManager.Default.t("VProgress_Timeout");
								if (result is Exception) {
									progressInformation = ((Exception)result).Message;
								}
								_current.getUi().updateProgress(progressInformation, -1);
								_btnRetry.Visible = true;
								_btnRetry.Enabled = true;
							} else {
								//ask action class next action to be done, which could result in multiple actions launch
								Triplet<bool, string, ProgressInfos> again = _current.getParent().treatResult(result);
								// A Key of true means the handler takes over. A branch list is
								// launched unless it is auto-launch or the user cancelled.
								// Otherwise everything after the current element is marked done.
								if (again.Key) {
									setResumeText(again.Value1);
									if (again.Value2 == null) {
										setUiToState(_current, null, VProgressionElement.State.done);
									} else {
										setUiToState(_current, again.Value2.getElements()[0], VProgressionElement.State.done);
										if (!again.Value2.isAutoLaunch() && !_canceled) {
											LaunchAction(again.Value2);
											return;
										}
									}
								} else {
									foreach (ProgressInfoElement e in _current.getParent().getElements()) {
										e.getUi().setState(VProgressionElement.State.done);
									}
									//if there was another action group among this action, launch it
									if (_elements.Count > 1) {
										// Locates the finished container by its parameters in
										// order to launch the following one. If none is found,
										// startIndex stays at -1 and the first container is
										// launched.
										int startIndex = -1;
										for (int i = 0; i < _elements.Count; ++i) {
											if (_elements[i].getActionParameters(false) == _launchedAction) {
												startIndex = i;
												break;
											}
										}
										if (startIndex + 1 < _elements.Count) {
											ProgressInfos nextLaunch = _elements[(startIndex + 1)];
											if (!nextLaunch.isAutoLaunch() && !_canceled) {
												LaunchAction(nextLaunch);
												return;
											}
										}
									}
								}

								// The success text is only reached when nothing else was launched.
								// It formats _textOnEndSuccess with the elapsed time since the
								// first launch.
								_pgTotal.Value = 100;
								// TickCount differences are in milliseconds, so 90000 ticks show
								// as one and a half minutes.
								TimeSpan processElapsed = TimeSpan.FromMilliseconds(Environment.TickCount - _firstActionLaunchedAt);
								setResumeText((_textOnEndSuccess != null? "<div color=green style='font-weight:bold;background-color:#FEFEFE' >" + string.Format(_textOnEndSuccess, StringUtilities.getTimeSpanString(processElapsed, null, true, false)) + "</div>" : ""));
							}
							_btnValidate.Visible = _btnValidate.Enabled = true;
							changeRunState(false);
							updateInfoText();
						}
					}
				}
				// Any running-like state switches the buttons to run mode, even for actions other
				// than the launched one.
				switch (state) {
					case ActionState.Connecting:
					case ActionState.Running:
					case ActionState.Waiting:
						if (!_running) {
							changeRunState(true);
						}
						StringManager.getTranslation("ComActions_State_" + state.ToString());
						break;
				}
			} catch (Exception) {}//animation issue
		}
		
		public void MessageChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, string message) {
			if (action == _launchedAction) { //may happen during graph, and first action launch, unfortunately
				if ((com.getAccessPointSn() == _waitedSensor || (sensor != null && sensor.SensorName == _waitedSensor))) {// can still wait for response after all files are sent
					if (this.InvokeRequired) {
						this.Invoke(new Act<WijiCom, ISensorLinkInfo, IActionParameters, string>(MessageChanged), new object[] { com, sensor, action, message });
						return;
					}
				}
			}
		}

		private bool _canceled;
		public void ProgressChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, int overallProgress, int stepProgress, string stepName) {
			try {
				// Empty notifications are ignored, so they cannot reset the bars.
				if (string.IsNullOrEmpty(stepName) && overallProgress == 0) {
					return;
				}
				if (action == _launchedAction) { //may happen during graph, and first action launch, unfortunately
					if ((com.getAccessPointSn() == _waitedSensor || (sensor != null && sensor.SensorName == _waitedSensor))) {// can still wait for response after all files are sent
						if (this.InvokeRequired) {
							this.Invoke(new Act<WijiCom, ISensorLinkInfo, IActionParameters, int, int, string>(ProgressChanged), new object[] { com, sensor, action, overallProgress, stepProgress, stepName });
							return;
						}
						//--------- order in here is important, no mess!
						if (_current.getUi().getState() != VProgressionElement.State.running) {
							_current.getUi().setState(VProgressionElement.State.running);
						}
						
						//--------- element progression
						updateProgress(action, stepName, stepProgress);

						//--------- elements (parts) progression
						_pgTotal.Visible = true; //from Complete to Progress, the bar comes back. Keep this code in order to catch lonely step advancement
						//find index of _current in _elements, and extract a percentage we will add to it
						int percent = 100;

						
						int currentElementIndex = 0;
						for(int i=0; i < _elements.Count; ++i) {
							if(_elements[i] == _current.getParent()) {
								currentElementIndex = i;
								break;
							}
						}
						// The overall bar gives each container an equal share. With 4 containers,
						// container index 2 at 60% gives 60/4 + 200/4 = 15 + 50 = 65. Integer
						// division truncates, so the result stays within 0–100 before the clamp.
						percent = (overallProgress / _elements.Count) + ((currentElementIndex * 100) / _elements.Count);
						if (percent < 0) {
							percent = 0;
						} else if(percent > 100) {
							percent = 100;
						}
						_pgTotal.Value = percent;

						//check if user abords
						if (_canceled) {
							try {
								CommunicationManager.Instance.getCurrentWijiCom().CancelCurrentCommand();
							} catch { }
						}
					}
				}
			} catch (Exception) { }
		}

		/** <summary>asynchronous result</summary> */
		protected Doublet<bool, string> _asyncResult;
		internal VProgress setAsyncResult(Doublet<bool, string> val) {
			_asyncResult = val;
			return this;
		}

		/** <summary>
		 * this a form close because it is here, among all forms that is launched, that you don"t put the communication on hold.
		 * manage me dispatching into other forms and draw placement of the close button to other instance
		 * so that the same component is translated differently among forms
		 * </summary>
		 * */
		protected override void OnVisibleChanged(EventArgs e) {
			// Reacts only to real visibility changes. Hiding cancels the command and detaches the
			// listeners once.
			if (this._previousVisible != this.Visible) {
				_previousVisible = this.Visible;
				if (!this.Visible) {
					try {
						CommunicationManager.Instance.getCurrentWijiCom().CancelCurrentCommand();
					} catch (Exception) { }

					// Only an unanswered result is marked closed, so an earlier launch answer is
					// kept.
					if (_asyncResult != null && _asyncResult.Value == null) {
						_asyncResult.Key = false;
						_asyncResult.Value = "close";
					}
					CommunicationManager.Instance.removeStateChangeListener(this);
					CommunicationManager.Instance.removeProgressChangeListener(this);
					CommunicationManager.Instance.removeMessageChangeListener(this);
				}
			}
			base.OnVisibleChanged(e);
		}

		private void changeRunState(bool start) {
			// Leaving the running state clears a pending cancel. _running is set before
			// marshalling, so the UI branch sees the new value.
			if (this._running) {
				_canceled = false;
			}
			this._running = start;
			if (this.InvokeRequired) {
				this.Invoke(new Act<bool>(changeRunState), new object[]{
					start
				});
				return;
			}
			if (this._running) {
				_pgTotal.Visible = true;
				_btnCancelAction.Visible = true;
				_btnCancelAction.Enabled = true;
				_btnLaunch.Visible = false;
				_btnRetry.Visible = false;
				this._btnValidate.Visible = false;
				_label.Visible = false;//but keep reset text eg 100%: End, elapsed time: .. etc
			} else {
				_btnCancelAction.Visible = false;
				this._btnValidate.Visible = true;
			}
		}

		/** <summary>additional actions to consider</summary> */
		private void _btnCancelAction_Click(object sender, EventArgs e) {
			_btnCancelAction.Enabled = false;
			_canceled = true;
			try {
				CommunicationManager.Instance.getCurrentWijiCom().CancelCurrentCommand();
			} catch { }
			// Set again after the cancel call, in case a state change during CancelCurrentCommand
			// cleared the flag.
			_canceled = true;
		}

		private void v_ClickRetry(object sender, EventArgs e) {
			_btnRetry.Enabled = false;
			if (_current != null) {
				_canceled = false;
				// A retry relaunches the whole container of the failed element, not the failed
				// element alone.
				LaunchAction(_current.getParent());
			}
		}

		private void btnLaunch_Click(object sender, EventArgs e) {
			_btnLaunch.Enabled = false;
			_btnValidate.Enabled = false;
			if (_asyncResult != null) {
				_asyncResult.Key = true;
				// The launch button always starts the first container, and its name is reported as
				// the async answer.
				_asyncResult.Value = _elements[0].ToString();
			}
			LaunchAction(_elements[0]);
		}
	}
}
