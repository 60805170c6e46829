using System;
using System.IO;
using System.Threading;
using Xunit;

namespace VoiceAutocadPC.Tests
{
    public class SendKeyEventsTests
    {
        private static string Block(string file)
        {
            // Backslashes are doubled because the path appears inside a LISP string in the typed
            // text. For example, C:\app\blocks\Door.dwg is expected as C:\\app\\blocks\\Door.dwg.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blocks", file).Replace("\\", "\\\\");
        }

        [Fact]
        public void KeyCommandsArePressedAndAWordIsTypedInCapitals()
        {
            using (var output = new KeyboardOutput())
            {
                var keys = new SendKeyEvents();
                keys.keyPresses("Esc");
                output.WaitFor("KeyPress ESCAPE");
                keys.keyPresses("Ctrl+Z");
                output.WaitFor("ModifiedKeyStroke CONTROL+VK_Z");
                keys.keyPresses("line");
                output.WaitFor("TextEntry LINE", "KeyPress RETURN");
            }
        }

        [Fact]
        public void ACommandThatArrivesWhileAnotherIsPressedWaitsForIt()
        {
            using (var output = new KeyboardOutput())
            {
                var keys = new SendKeyEvents();
                // While reset, the first console write blocks, so the Esc is still being pressed
                // when Enter arrives 200 ms later.
                output.Open.Reset();
                keys.keyPresses("Esc");
                Thread.Sleep(200);
                keys.keyPresses("Enter");
                Thread.Sleep(200);
                output.Open.Set();
                string written = output.WaitFor("KeyPress RETURN");
                // WaitFor returns all that was written, so this checks that the earlier Esc was
                // not lost once the console opened again.
                Assert.Contains("KeyPress ESCAPE", written);
            }
        }

        [Fact]
        public void WithAnotherWindowInFrontOnlyKeysOutsideAutoCadArePressed()
        {
            using (var output = new KeyboardOutput("Untitled - Notepad"))
            {
                var keys = new SendKeyEvents();
                // With Notepad in front, "line" yields only a "No need to run command" message and
                // no TextEntry, while the Esc after it is still pressed.
                keys.keyPresses("line");
                keys.keyPresses("Esc");
                string written = output.WaitFor("KeyPress ESCAPE");
                Assert.Contains("No need to run command", written);
                Assert.DoesNotContain("TextEntry", written);
            }
        }

        [Fact]
        public void BlockMessagesInsertBlocksAndAddLayouts()
        {
            using (var output = new KeyboardOutput())
            {
                var keys = new SendKeyEvents();
                // For category A: Escape, then one insert line, then Return. ScaleX 2 fills both
                // _X and _Z, ScaleY 3 fills _Y, Rotation 90 fills _rotate, and "pause" is left for
                // AutoCAD to take the insertion point.
                keys.keyPresses("FileName: Door, Category: A, ScaleX: 2, ScaleY: 3, Rotation: 90");
                output.WaitFor("KeyPress ESCAPE",
                    "TextEntry (vl-cmdf \"_.-insert\" \"" + Block("Door.dwg") + "\" \"_X\" 2 \"_Y\" 3 \"_Z\" 2 \"_rotate\" 90 pause)",
                    "KeyPress RETURN");

                // "Title block" is in Constants.CategoryB, so an explode of the last entity is
                // appended to the same typed line.
                keys.keyPresses("FileName: Title block, Category: B, ScaleX: 1, ScaleY: 1, Rotation: 0");
                output.WaitFor("TextEntry (vl-cmdf \"_.-insert\" \"" + Block("Title block.dwg") + "\" \"_X\" 1 \"_Y\" 1 \"_Z\" 1 \"_rotate\" 0 pause)(vl-cmdf \"_explode\" (entlast))",
                    "KeyPress RETURN");

                // The template for a C layout follows the list that holds the name: A3 is in
                // CategoryCMetrics, ANSI B in CategoryCImperial, and ARCH E1 in
                // CategoryCImperialArch.
                keys.keyPresses("FileName: A3, Category: C, ScaleX: 1, ScaleY: 1, Rotation: 0");
                output.WaitFor("TextEntry (command \"layout\" \"T\" \"" + Block("Formats metric set.dwt") + "\" \"A3\")");
                keys.keyPresses("FileName: ANSI B, Category: C, ScaleX: 1, ScaleY: 1, Rotation: 0");
                output.WaitFor("TextEntry (command \"layout\" \"T\" \"" + Block("Formats imperial set.dwt") + "\" \"ANSI B\")");
                keys.keyPresses("FileName: ARCH E1, Category: C, ScaleX: 1, ScaleY: 1, Rotation: 0");
                output.WaitFor("TextEntry (command \"layout\" \"T\" \"" + Block("Formats imperial arch set.dwt") + "\" \"ARCH E1\")");
            }
        }

        [Fact]
        public void ABlockMessageWithTooFewFieldsTypesNothingAfterTheEscape()
        {
            using (var output = new KeyboardOutput())
            {
                var keys = new SendKeyEvents();
                // Only three of the five fields are given; the Escape is still pressed, nothing is
                // typed, and the Enter that follows is still handled.
                keys.keyPresses("FileName: Door, Category: A, ScaleX: 1");
                keys.keyPresses("Enter");
                string written = output.WaitFor("KeyPress RETURN");
                Assert.Contains("KeyPress ESCAPE", written);
                Assert.DoesNotContain("TextEntry", written);
            }
        }
    }
}
