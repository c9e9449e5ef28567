/*
 * Hosts an interactive scripting console inside a WinForms text box, sending typed lines to a
 * scripting engine and appending its output back into the box. The constructor borrows the shared
 * console engine and points its standard output, error and input at stream wrappers over this
 * control. It then prints a header and the first prompt. Pressing Enter runs ProcessShellInput,
 * which either hands the line to a script blocked in ReadLine or passes it to ExecCommand.
 * ExecCommand picks the next prompt by whether the input formed a complete statement. Disposal
 * returns the engine's streams to the process console.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Media;

using WinForms = System.Windows.Forms;

using Melmedex.Prireza.CoreDotNet.Services;
using Melmedex.Prireza.CoreDotNet.Util;
using Melmedex.Prireza.PluginCoreDotNet.Scripting;

namespace Melmedex.Prireza.DesktopPlugin.Shell
{
    /// <summary>
    /// Line-based console contract; the private stream classes reach the shell only through these
    /// three methods.
    /// </summary>
    internal interface IShell {
        string ReadLine();
        void Write(string text);
        void WriteLine(string text);
    }
}

namespace Melmedex.Prireza.DesktopPlugin.Shell.Gui
{
    public delegate void ShellExitDelegate(Object sender, ShellExitEventArgs args);
    internal class CommandShell : ShellStyleTextBox, IShell
    {
        // -----------------------------------------------------------------------------------------------

        private class OutputStream : MemoryStream {
            private CommandShell _shell;
            public OutputStream(CommandShell shell) { _shell = shell;}
            /// <summary>
            /// Each buffer the engine writes is decoded with the system default encoding and
            /// appended at once, so nothing builds up in the MemoryStream itself.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count) {
                string text = Encoding.Default.GetString(buffer, offset, count);
                _shell.Write(text);
            }
        }

        // -----------------------------------------------------------------------------------------------

        private class InputStream : MemoryStream {
            private CommandShell _shell;
            private byte[] _readBytes;
            private int _readBytesOffset;

            public InputStream(CommandShell shell) { _shell = shell;}
            /// <summary>
            /// Serves one typed line per ReadLine, handing out up to count bytes per call. For
            /// example, a 10-byte line read with count 4 returns 4, then 4, then 2, and the buffer
            /// is then cleared so the next call blocks for a new line.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) {
                if(_readBytes == null) {
                    string text = _shell.ReadLine();
                    _readBytes = Encoding.Default.GetBytes(text);
                    _readBytesOffset = 0;
                }
                int bytesRead = Math.Min(count, _readBytes.Length - _readBytesOffset);
                if(bytesRead > 0) {
                    Array.ConstrainedCopy(_readBytes, _readBytesOffset, buffer, offset, bytesRead);
                    _readBytesOffset += bytesRead;
                    if(_readBytesOffset >= _readBytes.Length) {
                        _readBytes = null;
                    }
                } else if(_readBytesOffset >= _readBytes.Length) {
                    // an empty line: the next read asks for a new one
                    _readBytes = null;
                }
                return bytesRead;
            }
        }

        // -----------------------------------------------------------------------------------------------

        public event ShellExitDelegate ShellExit;
        
        DesktopPythonScriptingEngine _scriptingEngine;
        string _prompt;
        OutputStream _outputStream;

        enum ReadLineStatus { NotWaiting, Waiting, Ready };
        /// <summary>
        /// Handshake state: Waiting while a script is blocked for input, Ready once Enter is
        /// pressed, and NotWaiting again when ReadLine takes the line.
        /// </summary>
        ReadLineStatus _readLineStatus = ReadLineStatus.NotWaiting;
        /// <summary>
        /// Guards _readLineStatus, which ReadLine's polling loop and ProcessShellInput both change.
        /// </summary>
        object _readLineLock = new Object();
        /// <summary>
        /// Cycle of completion candidates for the current input; null means the next Tab computes a
        /// fresh set.
        /// </summary>
        TabCompletionMatches _tabCompletionMatches = null;

        // -----------------------------------------------------------------------------------------------

        public CommandShell()
        {
            // A setup failure is printed into the box instead of being thrown, so the control is
            // still created.
            try {
                _scriptingEngine = DesktopPluginMain.ConsoleScriptEngineInstance;
                _scriptingEngine.AttachToDesktop();
                _scriptingEngine.ReinitScope();

                _outputStream = new OutputStream(this);
                // Output and error share one stream, so both appear inline in the box.
                _scriptingEngine.SetStandardOutput(_outputStream);
                _scriptingEngine.SetStandardError(_outputStream);
                _scriptingEngine.SetStandardInput(new InputStream(this));

                this.IsTabAnInputKey = true;

                _scriptingEngine.Execute("printheader()");
                _prompt = _scriptingEngine.Prompt;
                Write(_prompt);
            } catch(Exception e) {
                this.WriteLine(e.ToString());
            }
        }

        protected override void OnEnterKeyPressed() {
            base.OnEnterKeyPressed();
            ProcessShellInput();
        }

        /// <summary>
        /// Streams are restored before base disposal so later script output no longer goes to this
        /// control.
        /// </summary>
        protected override void ShellStyleTextBox_Disposed(object sender, EventArgs e) {
            DetachFromScriptingEngine(); 
            base.ShellStyleTextBox_Disposed(sender, e);
        }

        /// <summary>
        /// Deleting an item resets the engine's scope; nothing happens once the shell has detached.
        /// </summary>
        public void OnDeleteItem(string itemName) {
            if(_scriptingEngine != null)
                _scriptingEngine.ReinitScope();
        }

        /// <summary>
        /// Points the engine's three streams back at the process console and detaches it. Clearing
        /// the field makes repeat calls and OnDeleteItem do nothing.
        /// </summary>
        public void DetachFromScriptingEngine() {            
            if(_scriptingEngine != null) {
                _scriptingEngine.SetStandardOutput(Console.OpenStandardOutput());
                _scriptingEngine.SetStandardError(Console.OpenStandardError());
                _scriptingEngine.SetStandardInput(Console.OpenStandardInput());
                _scriptingEngine.DetachFromDesktop();
                _scriptingEngine = null;
            }
        }

        // -----------------------------------------------------------------------------------------------

        public string ReadLine()
        {
            this.AppendText("");    // Cause a new line if there is not one already.

            // Blocks the caller while pumping UI messages, so the user can still type and press
            // Enter. ProcessShellInput sets the status to Ready, and this loop sees it within
            // about 100 ms, then returns the current input.
            lock (_readLineLock) { _readLineStatus = ReadLineStatus.Waiting; }
            while (true) {
                Application.DoEvents();
                lock (_readLineLock) {
                    if (_readLineStatus == ReadLineStatus.Ready) {
                        _readLineStatus = ReadLineStatus.NotWaiting;
                        break;
                    }
                }
                Thread.Sleep(100);
            }
            return this.ShellInput;
        }

        // -----------------------------------------------------------------------------------------------

        delegate void WriteLineDelegate(string text);

        public void Write(string text) {
            // Output may arrive from a non-UI thread; Invoke runs the append on the control's
            // thread and waits for it to finish.
            if (this.InvokeRequired) {
                this.Invoke(new WriteLineDelegate(this.AppendText), new object[] { text });
            } else {
                this.AppendText(text);
            }
        }

        public void WriteLine(string text)
        {
            this.Write(text + '\n');
        }

        // -----------------------------------------------------------------------------------------------

        protected override void OnKeyDown(KeyEventArgs e) {
            switch (e.KeyCode) {
                case WinForms.Keys.Tab:
                    // The first Tab after other typing computes candidates for the current input;
                    // later Tabs reuse them to cycle.
                    if (_tabCompletionMatches == null) {
                        _tabCompletionMatches = TabCompletionMatches.FindMatches(_scriptingEngine, ShellInput);
                        if (_tabCompletionMatches.Count == 0) {
                            SystemSounds.Beep.Play();
                            e.SuppressKeyPress = true;
                            break;
                        }
                    }
                    if (_tabCompletionMatches.Count > 0) {
                        // Shift+Tab steps backwards; each choice replaces the input with Root
                        // followed by the candidate.
                        string match = e.Modifiers == Keys.Shift ? _tabCompletionMatches.GetPrevious() : _tabCompletionMatches.GetNext();
                        this.SetInputText(_tabCompletionMatches.Root + match);
                        e.SuppressKeyPress = true;
                    }
                    break;
                // Modifier keys alone keep the cycle, so holding Shift for Shift+Tab does not
                // reset it.
                case WinForms.Keys.ShiftKey:
                case WinForms.Keys.ControlKey:
                case WinForms.Keys.LWin:
                case WinForms.Keys.RWin:
                case WinForms.Keys.Apps:
                case WinForms.Keys.Alt:
                    break;
                default:
                    // Any other key ends the cycle, so the next Tab recomputes from the edited
                    // input.
                    _tabCompletionMatches = null;
                    break;
            }
            
            base.OnKeyDown(e);
        }

        // -----------------------------------------------------------------------------------------------

        void ProcessShellInput() {
            string text = this.ShellInput;
            if(text == null)
                return;
            
            bool isInWaitingStatus;
            // When a script is waiting in ReadLine, Enter only releases it with the typed line
            // instead of running the line as a command.
            lock (_readLineLock) { isInWaitingStatus = (_readLineStatus == ReadLineStatus.Waiting); }
            if(isInWaitingStatus) {
                lock (_readLineLock) { _readLineStatus = ReadLineStatus.Ready; }
                return;
            }

            ExecCommand(text);
        }

        // -----------------------------------------------------------------------------------------------

        void ExecCommand(string text) {
            bool commandComplete;
            // The ! escape works only at the primary prompt, not inside a continued statement. For
            // example, "  !dir" is trimmed to "!dir", and every leading '!' is stripped, so "dir"
            // runs with its output shown in the box.
            if(_prompt == _scriptingEngine.Prompt) {
                text = text.TrimStart(null);
                if (text.StartsWith("!")) {
                    string command = text.TrimStart(new char[] {'!'});
                    ProcessManager.ExecShellCommand(command, _outputStream);
                    Write(_prompt);
                    return;
                }
            }
            try {
                // The engine receives the untrimmed line and reports whether the statement is
                // complete.
                commandComplete = _scriptingEngine.InterpretInput(this.ShellInput);
            } catch(ScriptingExitException) {
                if(ShellExit != null) {
                    ShellExit(this, new ShellExitEventArgs());
                }
                return;
            } catch (Exception e) {
                WriteLine(e.Message);
                commandComplete = true;
            }
            // An incomplete statement gets the continuation prompt, and that also turns off the !
            // escape for the next line.
            _prompt = commandComplete ? _scriptingEngine.Prompt : _scriptingEngine.ContinuationPrompt;
            Write(_prompt);
        }
    }
}
