/*
 * A RichTextBox that behaves like a console: text before InputStartPos is prior output, and text
 * from there to the end is the user's current input. Appending output or replacing Text moves
 * InputStartPos to the new end. Key handling then keeps the caret from editing before that point,
 * snapping it to the end when it strays. Up/PageUp and Down/PageDown swap the input for entries
 * from a private CommandHistory, and releasing Enter records the input there. The control owns a
 * monospace font and disposes it when the control itself is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Melmedex.Prireza.DesktopPlugin.Shell.Gui
{
    class ShellStyleTextBox : RichTextBox
    {
        /// <summary>
        /// Newest entries sit at index 0; _index is the last recalled position, and -1 means
        /// nothing newer can be recalled.
        /// </summary>
        private class CommandHistory
        {
            readonly static Regex _newlinePattern = new Regex(@"\r?\n", RegexOptions.Compiled);

            /// <summary>
            /// Splits multi-line input and records each non-empty line, so blank pieces such as the
            /// one after a trailing newline are dropped. A new line is inserted at 0 and leaves
            /// _index at -1, so the next GetPrevious returns it. A repeated line keeps its slot and
            /// sets _index one below it. For example, with history ["b","a"], Add("a") sets _index
            /// to 0, and the next GetPrevious moves to 1 and returns "a".
            /// </summary>
            public void Add(string command)
            {
                if (string.IsNullOrEmpty(command))
                    return;
                string[] lines = _newlinePattern.Split(command);
                foreach (string line in lines)
                {
                    if (line != string.Empty)
                    {
                        _index = _history.IndexOf(line);
                        if (_index == -1)
                        {
                            _history.Insert(0, line);
                        }
                        else
                        {
                            --_index;
                        }
                    }
                }
            }

            /// <summary>
            /// Moves toward newer entries but stops at index 0, which is returned again on repeated
            /// calls; returns null when nothing has been recalled yet.
            /// </summary>
            public string GetNext()
            {
                if (_history.Count == 0 || _index == -1)
                    return null;
                if (_index > 0)
                {
                    --_index;
                }
                return _history[_index];
            }

            /// <summary>
            /// Moves toward older entries, clamping at the oldest, which repeats on further calls;
            /// from the -1 state after a new Add the first call yields index 0.
            /// </summary>
            public string GetPrevious()
            {
                if (_history.Count == 0)
                    return null;
                if (_index < _history.Count - 1)
                {
                    ++_index;
                }
                return _history[_index];
            }

            List<string> _history = new List<string>();
            int _index;
        }

        /// <summary>
        /// Boundary between output and editable input; every method below treats positions before
        /// it as read-only.
        /// </summary>
        private int InputStartPos { get; set; }

        public bool IsTabAnInputKey
        {
            get
            {
                return this.AcceptsTab;
            }

            set
            {
                this.AcceptsTab = value;
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }

            // Whole text replaced, so all of it becomes output and input starts empty at the end.
            set
            {
                base.Text = value;
                MarkShellInputStartPos();
                EnforceShellInputArea();
            }
        }

        /// <summary>
        /// Null when InputStartPos lies beyond the current text, for example after text was removed
        /// by other means.
        /// </summary>
        public string ShellInput
        {
            get 
            {
                try
                {
                    return Text.Substring(InputStartPos);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Appended text counts as output: the boundary moves past it, and the caret goes to the
        /// end ready for new input.
        /// </summary>
        public void AppendText(string text)
        {
            base.AppendText(text);
            MarkShellInputStartPos();
            EnforceShellInputArea();
            SelectionStart = TextLength;
        }

        /// <summary>
        /// Setting Text moves the boundary to the truncated length, which equals the old boundary;
        /// base.AppendText then leaves the boundary alone, so the recalled command stays editable
        /// input.
        /// </summary>
        public void SetInputText(string inputText)
        {
            Text = Text.Substring(0, InputStartPos);
            base.AppendText(inputText);
            SelectionStart = TextLength;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Suppressed at the boundary so Backspace can never delete the last output
                // character.
                case Keys.Back:
                    EnforceShellInputArea();
                    if (SelectionStart <= InputStartPos)
                    {
                        e.SuppressKeyPress = true; // don't give annoying beep
                    }
                    break;
                case Keys.Return:
                    // Caret goes to the end so the newline is added after the whole input rather
                    // than splitting it.
                    SelectionStart = TextLength;
                    break;
                case Keys.Up:
                case Keys.PageUp:
                    {
                        string prevCommand = _commandHistory.GetPrevious();
                        if (prevCommand != null)
                        {
                            SetInputText(prevCommand);
                        }
                        // Also suppressed when history is empty, so the caret never leaves the
                        // input line.
                        e.SuppressKeyPress = true; // prevent jumping back to beginning of text on Up and PageUp
                        break;
                    }
                case Keys.Down:
                case Keys.PageDown:
                    {
                        string nextCommand = _commandHistory.GetNext();
                        if (nextCommand != null)
                        {
                            SetInputText(nextCommand);
                        }
                        e.SuppressKeyPress = true; // prevent jumping back to beginning of text on Down and PageDown
                        break;
                    }
                // Stops the caret moving left past the start of the input.
                case Keys.Left:
                    EnforceShellInputArea();
                    if (SelectionStart <= InputStartPos)
                    {
                        e.SuppressKeyPress = true; // don't give annoying beep
                    }
                    break;
                case Keys.Home:
                    SelectionStart = InputStartPos;
                    e.SuppressKeyPress = true; // don't jump to beginning of text
                    break;
                case Keys.End:
                    SelectionStart = TextLength;
                    e.SuppressKeyPress = true; // don't jump to end of text
                    break;
                case Keys.Right:
                // Copy shortcuts are exempt so output text can still be selected and copied; any
                // other key first pulls a stray caret to the end.
                default:
                    // Only enforce InputStartPos if the key wasn't a copy (ctrl-c, ctrl-insert)
                    if ((e.Modifiers != Keys.Control) ||
                        (e.KeyCode != Keys.C && e.KeyCode != Keys.Insert))
                    {
                        // This only matters when the user has navigated some place
                        // we don't want to be and starts typing. Snap the insertion
                        // point to the end before accepting input.
                        EnforceShellInputArea();
                    }
                    break;
                case Keys.ShiftKey:
                case Keys.ControlKey:
                case Keys.Alt:
                case Keys.LWin:
                case Keys.RWin:
                case Keys.Apps:
                    break; // ignore when modifier keys are down
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// History is recorded on key-up, after the key-down handling and the newline insertion
        /// have completed.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs args)
        {
            if (args.KeyCode == Keys.Return)
            {
                OnEnterKeyPressed();
            }
            base.OnKeyUp(args);
        }

        /// <summary>
        /// ShellInput may be null here; CommandHistory.Add ignores null and empty input.
        /// </summary>
        protected virtual void OnEnterKeyPressed()
        {
            _commandHistory.Add(ShellInput);
        }

        private void EnforceShellInputArea()
        {
            // Only a caret before the boundary moves; a caret already inside the input stays where
            // it is.
            if (SelectionStart < InputStartPos)
            {
                SelectionStart = TextLength;
            }
        }

        CommandHistory _commandHistory = new CommandHistory();

        private void MarkShellInputStartPos()
        {
            InputStartPos = TextLength;
        }

        public ShellStyleTextBox()
        {
            // Owned by this control and released in the Disposed handler below.
            _font = new Font("Courier New", 11f);
            Disposed += new EventHandler(ShellStyleTextBox_Disposed);
            Font = _font;
            AutoWordSelection = true;
        }

        virtual protected void ShellStyleTextBox_Disposed(object sender, EventArgs e)
        {
            _font.Dispose();
        }

        private Font _font;
    }

}
