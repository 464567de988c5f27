/*
 * Displays a question's rich-text content above five fixed answer rows, each a radio button paired
 * with an editable label, and reports changes back out. The constructor loads the question's flow
 * document, fills rows from the question's answer list and hides blank rows unless descriptive
 * blanks are requested. Checking a button raises ButtonSelectionChanged with that row's label
 * text, while label edits raise AnswerTextChanged carrying all five rows. The _acceptChanges flag,
 * set by enable and cleared by disable, gates mouse-driven label editing; disable and Ctrl+Enter
 * commit pending label edits. updateAnswers pushes outside values in without echoing them back as
 * text changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using cydetra.gui.controls;
using core.project;

namespace cydetra.gui.stimulus
{
	public partial class QuestionElement : AbstractDocumentElement
	{
		public class AnswerSelectedEventArgs : System.EventArgs
		{
			public System.Guid questionID;
			public string questionName;
			public string selection;
		}
		public event System.EventHandler<AnswerSelectedEventArgs> ButtonSelectionChanged;

		public class AnswersChangedEventArgs : System.EventArgs
		{
			public System.Guid questionID;
            /// <summary>
            /// Pairs of (label text, checked-state string) in row order; onAnyLabelContentChanged
            /// always builds exactly five.
            /// </summary>
            public List<(string, string)> answers;
        }
		public event System.EventHandler<AnswersChangedEventArgs> AnswerTextChanged;

		/// <summary>
		/// Source question; its contentID and name stamp every selection event.
		/// </summary>
		private StimulusContentQuestion _question;
		/// <summary>
		/// Stays false until enable runs, so the mouse handlers ignore clicks before then.
		/// </summary>
		private bool _acceptChanges;

		public QuestionElement(StimulusContentQuestion question, bool showDescriptiveBlankValue, bool isEditable, bool isInteractive)
		{
			InitializeComponent();
			initDocumentElement(richTextBox, question.makeFlowDocument() );

			_question = question;
			_acceptChanges = false;

			// Label cursors
			el1.TextCursor = richTextBox.Cursor;
			el2.TextCursor = richTextBox.Cursor;
			el3.TextCursor = richTextBox.Cursor;
			el4.TextCursor = richTextBox.Cursor;
			el5.TextCursor = richTextBox.Cursor;

			el1.BlankContent = "[unused]";
			el2.BlankContent = "[unused]";
			el3.BlankContent = "[unused]";
			el4.BlankContent = "[unused]";
			el5.BlankContent = "[unused]"; 

			// Label events
			el1.ContentChanged += onAnyLabelContentChanged;
			el2.ContentChanged += onAnyLabelContentChanged;
			el3.ContentChanged += onAnyLabelContentChanged;
			el4.ContentChanged += onAnyLabelContentChanged;
			el5.ContentChanged += onAnyLabelContentChanged;



			// Buttons
			rb1.IsEnabled = isInteractive;
			rb2.IsEnabled = isInteractive;
			rb3.IsEnabled = isInteractive;
			rb4.IsEnabled = isInteractive;
			rb5.IsEnabled = isInteractive;

			// A shared GroupName makes the five buttons mutually exclusive; WPF groups by name
			// within one root, so two questions with the same name would share a single group.
			rb1.GroupName = question.name;
			rb2.GroupName = question.name;
			rb3.GroupName = question.name;
			rb4.GroupName = question.name;
			rb5.GroupName = question.name;

			
			// Rows are filled only for answers that exist, from the fifth down to the first;
			// answers beyond five are ignored and rows without an answer stay visible and
			// untouched.
			if (question.answers.Count > 4)
			{

				el5.EditableContent = question.answers[4].Item1;
				// Setting IsChecked can run onRadioButtonCheckedEvent, but no listener can be
				// attached to ButtonSelectionChanged before the constructor returns, so nothing is
				// raised outward.
				rb5.IsChecked = StimulusContentQuestion.isChecked( question.answers[4].Item2 );
				
				if (!showDescriptiveBlankValue && el5.EditableContent == "")
				{
					// Hidden rather than Collapsed keeps the row's space, so the remaining answers
					// keep their positions.
					rb5.Visibility = Visibility.Hidden;
					el5.Visibility = Visibility.Hidden;
				}
			}

			if (question.answers.Count > 3)
			{
				el4.EditableContent = question.answers[3].Item1;
				rb4.IsChecked = StimulusContentQuestion.isChecked( question.answers[3].Item2 );

				if (!showDescriptiveBlankValue && el4.EditableContent == "")
				{
					rb4.Visibility = Visibility.Hidden;
					el4.Visibility = Visibility.Hidden;
				}
			}

			if (question.answers.Count > 2)
			{
				el3.EditableContent = question.answers[2].Item1;
				rb3.IsChecked = StimulusContentQuestion.isChecked(question.answers[2].Item2);

				if (!showDescriptiveBlankValue && el3.EditableContent == "")
				{
					rb3.Visibility = Visibility.Hidden;
					el3.Visibility = Visibility.Hidden;
				}
			}

			if (question.answers.Count > 1)
			{
				el2.EditableContent = question.answers[1].Item1;
				rb2.IsChecked = StimulusContentQuestion.isChecked( question.answers[1].Item2 );

				if (!showDescriptiveBlankValue && el2.EditableContent == "")
				{
					rb2.Visibility = Visibility.Hidden;
					el2.Visibility = Visibility.Hidden;
				}
			}

			if (question.answers.Count > 0)
			{
				el1.EditableContent = question.answers[0].Item1;
				rb1.IsChecked = StimulusContentQuestion.isChecked( question.answers[0].Item2 );

				if (!showDescriptiveBlankValue && el1.EditableContent == "")
				{
					rb1.Visibility = Visibility.Hidden;
					el1.Visibility = Visibility.Hidden;
				}
			}
		}


		// Dependency properties
		public static readonly DependencyProperty AnswerOrientationProperty = DependencyProperty.Register(	"AnswerOrientationBinding", typeof( System.Windows.Controls.Orientation ),
																											typeof( QuestionElement ),
																											new FrameworkPropertyMetadata((PropertyChangedCallback)null));
		
		public System.Windows.Controls.Orientation AnswerOrientation
		{
			get { return (System.Windows.Controls.Orientation)GetValue(AnswerOrientationProperty); }
			set
			{
				// Only the radio buttons' left margin differs, e.g. Vertical gives 40 and
				// Horizontal gives 15, with 5, 10, 5 on the other sides either way.
				Thickness margin =	value == System.Windows.Controls.Orientation.Vertical ?
									new Thickness(40, 5, 10, 5) : // Vertical orientation
									new Thickness(15, 5, 10, 5);  // Horizontal orientation

				rb1.Margin = margin;
				rb2.Margin = margin;
				rb3.Margin = margin;
				rb4.Margin = margin;
				rb5.Margin = margin;

				// Margins change only through this setter; a value stored on the property by other
				// means leaves them as they are.
				SetValue( AnswerOrientationProperty, value );
			}
		}


		public override void enable()
		{			
			base.enable();
			_acceptChanges = true;
		}

		public override void disable()
        {
			// Cleared before committing so the mouse handlers stop opening new edits while the
			// labels finish.
			_acceptChanges = false;

			el1.acceptChange();
            el2.acceptChange();
            el3.acceptChange();
            el4.acceptChange();
            el5.acceptChange();

			base.disable();
		}

		public override void setScale( double newWidth, double newHeight, double scaleX, double scaleY )
		{
			this.Width  = newWidth;
			this.Height = newHeight;
			// The transform scales rendering and layout, while Width and Height stay at the
			// unscaled size.
			this.LayoutTransform = new ScaleTransform( scaleX, scaleY );
		}

		public override void setWidth( double newWidth, double scaleX)
		{
			// Unlike setScale, the scale is folded into the size, e.g. width 200 at scaleX 1.5
			// gives 300.
			this.Width  = newWidth * scaleX;
		}

		public override void setHeight( double newHeight, double scaleY)
		{
			this.Height = newHeight * scaleY;
		}

		
		
		private void onRadioButtonCheckedEvent(object sender, RoutedEventArgs e)
		{
			AnswerSelectedEventArgs args = null;

			// Maps the sender's x:Name to its label; only Checked is wired, so unchecking a button
			// raises nothing.
			switch ((sender as RadioButton).Name)
			{
				case "rb1": args = new AnswerSelectedEventArgs(){ questionID = _question.contentID, questionName = _question.name, selection = el1.EditableContent}; break;
				case "rb2": args = new AnswerSelectedEventArgs(){ questionID = _question.contentID, questionName = _question.name, selection = el2.EditableContent}; break;
				case "rb3": args = new AnswerSelectedEventArgs(){ questionID = _question.contentID, questionName = _question.name, selection = el3.EditableContent}; break;
				case "rb4": args = new AnswerSelectedEventArgs(){ questionID = _question.contentID, questionName = _question.name, selection = el4.EditableContent}; break;
				case "rb5": args = new AnswerSelectedEventArgs(){ questionID = _question.contentID, questionName = _question.name, selection = el5.EditableContent}; break;
			}

			// A sender whose name matches no row leaves args null and raises no event.
			if( args != null)
			{
				ButtonSelectionChanged?.Invoke(this, args);
			}
		}

		private void onAnswerMouseDown(object sender, MouseButtonEventArgs e)
		{
			if(_acceptChanges)
			{
				(sender as EditableLabel).switchToRenaming();
				// Marking it handled stops the press from routing on to parent handlers.
				e.Handled = true;
			}
		}

		private void onControlMouseDown(object sender, MouseButtonEventArgs e)
		{
			// ClickCount == 1 means the first click of a double-click commits every label, but the
			// second does not.
			if (e.ClickCount == 1 && _acceptChanges)
			{
				el1.acceptChange();
				el2.acceptChange();
				el3.acceptChange();
				el4.acceptChange();
				el5.acceptChange();
			}
		}

        public void updateAnswers(List<(string,string)> answers)
        {
			// Unsubscribe to prevent recursive calls
            el1.ContentChanged -= onAnyLabelContentChanged;
            el2.ContentChanged -= onAnyLabelContentChanged;
            el3.ContentChanged -= onAnyLabelContentChanged;
            el4.ContentChanged -= onAnyLabelContentChanged;
            el5.ContentChanged -= onAnyLabelContentChanged;

			// Update values
            el1.EditableContent = answers[0].Item1;
			el2.EditableContent = answers[1].Item1;
			el3.EditableContent = answers[2].Item1;
			el4.EditableContent = answers[3].Item1;
			el5.EditableContent = answers[4].Item1;

			// The radio handlers stay attached, so a check set here still raises
			// ButtonSelectionChanged.
			rb1.IsChecked = StimulusContentQuestion.isChecked( answers[0].Item2 );
			rb2.IsChecked = StimulusContentQuestion.isChecked( answers[1].Item2 );
			rb3.IsChecked = StimulusContentQuestion.isChecked( answers[2].Item2 );
			rb4.IsChecked = StimulusContentQuestion.isChecked( answers[3].Item2 );
			rb5.IsChecked = StimulusContentQuestion.isChecked( answers[4].Item2 );

			// Resubscribe to keep updating
            el1.ContentChanged += onAnyLabelContentChanged;
            el2.ContentChanged += onAnyLabelContentChanged;
            el3.ContentChanged += onAnyLabelContentChanged;
            el4.ContentChanged += onAnyLabelContentChanged;
            el5.ContentChanged += onAnyLabelContentChanged;
        }

        private void onAnyLabelContentChanged(object sender, string e)
        {
            // Sender and text are ignored; every edit sends a fresh snapshot of all five rows,
            // e.g. changing row 2 still reports rows 1 to 5 with their checked states passed
            // through StimulusContentQuestion.toString.
            AnswersChangedEventArgs args = new AnswersChangedEventArgs()
			{ 
				answers = new List<(string, string)>()
				{
					(el1.EditableContent, StimulusContentQuestion.toString(rb1.IsChecked.Value) ),
					(el2.EditableContent, StimulusContentQuestion.toString(rb2.IsChecked.Value) ),
					(el3.EditableContent, StimulusContentQuestion.toString(rb3.IsChecked.Value) ),
					(el4.EditableContent, StimulusContentQuestion.toString(rb4.IsChecked.Value) ),
					(el5.EditableContent, StimulusContentQuestion.toString(rb5.IsChecked.Value) )
				}
			};

            AnswerTextChanged?.Invoke(this, args);
		}

		private void onKeyDown(object sender, KeyEventArgs e)
		{
			// Modifiers must equal Control alone, so Ctrl+Shift+Enter does not match.
			if ( (e.Key == Key.Enter) && (Keyboard.Modifiers == ModifierKeys.Control) )
            {
				// Commits pending label edits and clears _acceptChanges before the base class
				// disables the element.
				disable();
			}
		}
	}
}
