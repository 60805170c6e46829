using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using WindowsInput;
using WindowsInput.Native;

namespace VoiceAutocadPC
{
    class SendKeyEvents
    {

        string keystext;

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        string[] NonAutocadWindowKey = {
            "Esc",
            "Enter",
            "F1",
            "'Alt + K -> Enter'",
            "'Alt + B -> Enter'",
            "'Alt + I -> Enter'",
            "'Alt + V -> Enter'",
            "'Alt + D -> Enter'",
            "'Alt + R -> Enter'",
            "'Alt + K -> Enter'",
            "'Alt + K -> Enter'",
            "Alt+A",
            "Y+Enter",
            "N+Enter"
        };

        private Queue<string> command_queue = new Queue<string>();

        /// <summary>
        /// Checks if active window is CAD
        /// Only in that case we send command (Like Alt+X)
        /// </summary>
        /// <returns></returns>
        private bool IsAutoCadWindowOpen()
        {
            const int nChars = 256;
            StringBuilder Buff = new StringBuilder(nChars);
            IntPtr handle = GetForegroundWindow();

            if (GetWindowText(handle, Buff, nChars) > 0)
            {
                string title = Buff.ToString().ToLower();
                Console.WriteLine(title);
                return (title.Contains("autocad") || title.Contains("auto cad"));
            }
            return false;
        }

        /// <summary>
        /// This will check if we need to active autocad.
        /// For example, the "Opening autocad" command
        /// has to run without an AutoCAD window
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool IsInsideAutoCadCommand(string text)
        {
            if (text.Contains("Opening Autocad"))
            {
                return false;
            }

            return true;
        }

        public void keyPresses(String text)
        {
            bool isAdded = false;
            lock (command_queue)
            {
                command_queue.Enqueue(text);
                isAdded = command_queue.Count == 1;
            }
            if (isAdded)
            {
                Thread thread = new Thread(new ThreadStart(ProcessCommands));
                thread.Start();
            }
        }

        private void ProcessCommands()
        {
            bool more = true;
            while (more)
            {
                // The command stays queued while its keys are pressed, so keyPresses starts no
                // second thread meanwhile.
                lock (command_queue)
                {
                    keystext = command_queue.Peek();
                }
                pressKeys(null, null);
                lock (command_queue)
                {
                    command_queue.Dequeue();
                    more = command_queue.Count > 0;
                }
            }
        }

        private void pressKeys(object sender, DoWorkEventArgs e)
        {
            if (keystext==null)
            {
                return;
            }

            //Allowed commands Alt+A or Esc, even without an AutoCAD window
            if(IsInsideAutoCadCommand(keystext))
            {
                if(!IsAutoCadWindowOpen() && !NonAutocadWindowKey.Any(keystext.Contains))
                {
                    Console.WriteLine("No need to run command, we are not inside Autocad programm!");
                    return;
                }
            }

            try
            {
                Console.WriteLine($"Keypress: {keystext}");
                InputSimulator simulator = new InputSimulator();

                if (keystext != null && keystext.Contains(","))
                {
                    simulator.Keyboard.KeyPress(VirtualKeyCode.ESCAPE);
                    string[] commandPair = keystext.Split(',');

                    string[] commandArray = new string[5];
                    int i = 0;
                    foreach (string item in commandPair)
                    {
                        if (!item.Contains(" "))
                        {
                            return;
                        }
                        var commandItem = item.Split(new string[] { ": " }, StringSplitOptions.None);
                        commandArray[i] = commandItem[1];
                        i++;
                    }

                    if (i < 5)
                    {
                        return;
                    }

                    CommandMessage commandMessage = new CommandMessage()
                    {
                        FileName = commandArray[0],
                        Category = commandArray[1],
                        ScaleX = commandArray[2],
                        ScaleY = commandArray[3],
                        Rotation = commandArray[4]
                    };


                    String blockFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blocks", commandMessage.FileName + ".dwg");
                    StringBuilder command = new StringBuilder();

                    if (Constants.CategoryB.Contains(commandMessage.FileName))
                    {
                        // Insert also has to where to insert the block
                        command.Append("(vl-cmdf \"_.-insert\" \"");
                        command.Append(blockFile.Replace("\\", "\\\\"));
                        command.Append("\" \"_X\" " + commandMessage.ScaleX + " \"_Y\" " + commandMessage.ScaleY + " \"_Z\" " + commandMessage.ScaleX + " \"_rotate\" " + commandMessage.Rotation + " pause)");
                        command.Append("(vl-cmdf \"_explode\" (entlast))");
                        simulator.Keyboard.TextEntry(command.ToString());
                        simulator.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    }
                    else if (Constants.CategoryCImperial.Contains(commandMessage.FileName) || Constants.CategoryCImperialArch.Contains(commandMessage.FileName) || Constants.CategoryCMetrics.Contains(commandMessage.FileName))
                    {
                        string path = "";
                        if (Constants.CategoryCImperial.Contains(commandMessage.FileName))
                        {
                            path = "Formats imperial set.dwt";
                        }

                        if (Constants.CategoryCImperialArch.Contains(commandMessage.FileName))
                        {
                            path = "Formats imperial arch set.dwt";
                        }

                        if (Constants.CategoryCMetrics.Contains(commandMessage.FileName))
                        {
                            path = "Formats metric set.dwt";
                        }

                        string dwtPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blocks", path);
                        command.Append("(command \"layout\" \"T\" \"");
                        command.Append(dwtPath.Replace("\\", "\\\\"));
                        command.Append("\" \"" + commandMessage.FileName + "\")");
                        simulator.Keyboard.TextEntry(command.ToString());
                        simulator.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    }
                    else
                    {
                        command.Append("(vl-cmdf \"_.-insert\" \"");
                        command.Append(blockFile.Replace("\\", "\\\\"));
                        command.Append("\" \"_X\" " + commandMessage.ScaleX + " \"_Y\" " + commandMessage.ScaleY + " \"_Z\" " + commandMessage.ScaleX + " \"_rotate\" " + commandMessage.Rotation + " pause)");
                        simulator.Keyboard.TextEntry(command.ToString());
                        simulator.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    }

                }
                else
                {
                    if (!specialCommands(keystext, simulator))
                    {
                        simulator.Keyboard.TextEntry(keystext.ToUpper());
                        simulator.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    }
                }
               
            }
            catch (Exception ex)
            {
                Console.WriteLine("Sending events exception: " + ex);
            }
        }

        private bool specialCommands(string command, InputSimulator s)
        {
            Console.WriteLine("specialCommands:" + command);
            // Global AutoCAD Commands
            switch (command)
            {
                case "Esc":
                    s.Keyboard.KeyPress(VirtualKeyCode.ESCAPE);
                    return true;
                case "Enter":
                    s.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    return true;
                case "F1":
                    s.Keyboard.KeyPress(VirtualKeyCode.F1);
                    return true;
                case "F2":
                    s.Keyboard.KeyPress(VirtualKeyCode.F2);
                    return true;
                case "F3":
                    s.Keyboard.KeyPress(VirtualKeyCode.F3);
                    return true;
                case "F4":
                    s.Keyboard.KeyPress(VirtualKeyCode.F4);
                    return true;
                case "F5":
                    s.Keyboard.KeyPress(VirtualKeyCode.F5);
                    return true;
                case "F6":
                    s.Keyboard.KeyPress(VirtualKeyCode.F6);
                    return true;
                case "F7":
                    s.Keyboard.KeyPress(VirtualKeyCode.F7);
                    return true;
                case "F8":
                    s.Keyboard.KeyPress(VirtualKeyCode.F8);
                    return true;
                case "F9":
                    s.Keyboard.KeyPress(VirtualKeyCode.F9);
                    return true;
                case "F10":
                    s.Keyboard.KeyPress(VirtualKeyCode.F10);
                    return true;
                case "F11":
                    s.Keyboard.KeyPress(VirtualKeyCode.F11);
                    return true;
                case "F12":
                    s.Keyboard.KeyPress(VirtualKeyCode.F12);
                    return true;
                case "Space":
                    s.Keyboard.KeyPress(VirtualKeyCode.SPACE);
                    return true;
                case "Backspace":
                    s.Keyboard.KeyPress(VirtualKeyCode.BACK);
                    return true;
                case "Ctrl+0":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_0);
                    return true;
                case "Ctrl+1":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_1);
                    return true;
                case "Ctrl+2":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_2);
                    return true;
                case "Ctrl+3":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_3);
                    return true;
                case "Ctrl+4":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_4);
                    return true;
                case "Ctrl+7":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_7);
                    return true;
                case "Ctrl+8":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_8);
                    return true;
                case "Ctrl+9":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_9);
                    return true;
                case "Ctrl+C":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_C);
                    return true;
                case "Ctrl+X":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_X);
                    return true;
                case "Ctrl+V":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_V);
                    return true;
                case "Ctrl+Shift+C":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.VK_C);
                    return true;
                case "Ctrl+Shift+V":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.VK_V);
                    return true;
                case "Ctrl+Shift+L":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.VK_L);
                    return true;
                case "Ctrl+Shift+U":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.VK_U);
                    return true;
                case "Ctrl+Z":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_Z);
                    return true;
                case "Ctrl+Y":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_Y);
                    return true;
                case "Ctrl+E":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_E);
                    return true;
                case "Ctrl+F":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_F);
                    return true;
                case "Ctrl+G":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_G);
                    return true;
                case "Ctrl+H":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_H);
                    return true;
                case "Alt+F4":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.F4);
                    return true;
                case "Ctrl+Shift+H":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.VK_H);
                    return true;
                case "Alt+F8":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.F8);
                    return true;
                case "Alt+F10":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.F10);
                    return true;
                case "Alt+F11":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.F11);
                    return true;
                case "Ctrl+PageUp":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.PRIOR);
                    return true;
                case "Ctrl+PageDown":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.NEXT);
                    return true;
                case "Ctrl+Tab":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.TAB);
                    return true;
                case "Ctrl+Shift+Tab":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.TAB);
                    return true;
                case "Ctrl+F4":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.F4);
                    return true;
                case "Ctrl+F6":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.F6);
                    return true;
                case "Ctrl+Shift+F6":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.F6);
                    return true;
                case "Ctrl+A":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_A);
                    return true;
                case "Ctrl+Shift+A":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.VK_A);
                    return true;
                case "Ctrl+B":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_B);
                    return true;
                case "Ctrl+D":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_D);
                    return true;
                case "Ctrl+UF10":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, new[] { VirtualKeyCode.VK_U, VirtualKeyCode.F10 });
                    return true;
                case "Ctrl+I":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_I);
                    return true;
                case "Ctrl+J":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_J);
                    return true;
                case "Ctrl+K":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_K);
                    return true;
                case "Ctrl+L":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_L);
                    return true;
                case "Ctrl+M":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_M);
                    return true;
                case "Ctrl+N":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_N);
                    return true;
                case "Ctrl+O":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_O);
                    return true;
                case "Ctrl+P":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_P);
                    return true;
                case "Ctrl+Shift+P":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.VK_P);
                    return true;
                case "Ctrl+Q":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_Q);
                    return true;
                case "Ctrl+S":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_S);
                    return true;
                case "Ctrl+Shift+S":
                    s.Keyboard.ModifiedKeyStroke(new[] { VirtualKeyCode.CONTROL, VirtualKeyCode.SHIFT }, VirtualKeyCode.VK_S);
                    return true;
                case "Ctrl+T":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_T);
                    return true;
                case "Ctrl+U":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_U);
                    return true;
                case "Ctrl+W":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_W);
                    return true;
                case "'Alt + K -> Enter'":
                    Console.WriteLine("matched command: Alt + K -> Enter");
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.VK_K);
                    s.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    return true;
                case "'Alt + B -> Enter'":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.VK_B);
                    s.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    Console.WriteLine("matched command: Alt + B -> Enter");
                    return true;
                case "'Alt + I -> Enter'":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.VK_I);
                    s.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    Console.WriteLine("matched command: Alt + I -> Enter");
                    return true;
                case "'Alt + V -> Enter'":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.VK_V);
                    s.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    Console.WriteLine("matched command: Alt + V -> Enter");
                    return true;

                case "'Alt + D -> Enter'":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.VK_D);
                    s.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    Console.WriteLine("matched command: Alt + D -> Enter");
                    return true;
                case "'Alt + R -> Enter'":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.VK_R);
                    s.Keyboard.KeyPress(VirtualKeyCode.RETURN);
                    Console.WriteLine("matched command: Alt + R -> Enter");
                    return true;

                case "'Alt+A'":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.MENU, VirtualKeyCode.VK_A);
                    Console.WriteLine("matched command: Alt+A");
                    return true;
                case "Y+Enter":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.VK_Y, VirtualKeyCode.RETURN);
                    Console.WriteLine("matched command: Y+Enter");
                    return true;
                case "N+Enter":
                    s.Keyboard.ModifiedKeyStroke(VirtualKeyCode.VK_N, VirtualKeyCode.RETURN);
                    Console.WriteLine("matched command: N+Enter");
                    return true;
                case "Opening Autocad programm":
                    tryOpeningAutocad();
                    Console.WriteLine("Opening Autocad programm");
                    return true;
                default:
                    Console.WriteLine("specialCommands: not matched return false");
                    return false;
            }
        }

        private void tryOpeningAutocad()
        {
            for (int i = 2025; i > 2005; i--)
            {
                string path = @"C:\Program Files\Autodesk\AutoCAD " + i + @"\acad.exe";
                string pathX86 = @"C:\Program Files (x86)\Autodesk\AutoCAD " + i + @"\acad.exe";
                try
                {
                    Process.Start(path);
                    Console.WriteLine("Start Success with " + path);
                    break;
                }
                catch
                {
                    Console.WriteLine("Exception for path " + path);
                    try
                    {
                        Process.Start(pathX86);
                        Console.WriteLine("Start Success with " + pathX86);
                        break;
                    }
                    catch
                    {
                        Console.WriteLine("Exception for path " + pathX86);
                        continue;
                    }
                }
            }
        }
    }
}
