// The start: the host's part of Unity. It builds the app's scenes, runs the frame loop and turns
// typed commands into taps, head moves and the headset's back button, printing the screen after each.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Dorvolin.Example {
    /// <summary>
    /// Each command is applied to the live scene graph and answered with the screen text, so the
    /// loop below works as a text-driven test of the app's scenes.
    /// </summary>
    public static class Program {

        /// <summary>
        /// Returns 2 when no folder is given. Otherwise it returns 0 once input ends or a "quit"
        /// line is read.
        /// </summary>
        public static int Main(string[] args) {
            if (args.Length < 1) {
                Console.Error.WriteLine("usage: dotnet run --project example -- VIDEO_FOLDER [DPI]");
                return 2;
            }
            // The persistent folder is "Dorvolin" under the local application data folder. The
            // Create option makes the parent folder if it is missing, and CreateDirectory does
            // nothing if the folder already exists.
            Application.dataPath = AppContext.BaseDirectory;
            Application.persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Dorvolin");
            Directory.CreateDirectory(Application.persistentDataPath);
            // A relative video folder is resolved against the current directory. The DPI is
            // optional and is 0 when left out.
            Start(Path.GetFullPath(args[0]), args.Length > 1 ? float.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture) : 0);
            Console.WriteLine(Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
                try {
                    Console.WriteLine(Command(line));
                } catch (Exception e) {
                    Console.WriteLine(e.Message);
                }
            }
            return 0;
        }

        public static void Start(string videoFolder, float dpi) {
            Scenes.Register(videoFolder, dpi);
            SceneManager.LoadScene("Preload");
            Engine.Settle(30);
        }

        public static string Screen() {
            return "== " + SceneManager.GetActiveScene().name + " ==\n" + Engine.Dump();
        }

        // Runs one command, lets the scene settle and gives the screen, or what went wrong.
        public static string Command(string line) {
            // The line is split on single spaces, so two spaces in a row give an empty word. For
            // example, "look  10 20" passes an empty word to Number, which throws.
            var words = line.Trim().Split(' ');
            // The second word is looked up as a path for every command, including look and wait,
            // which never use the result.
            var target = words.Length > 1 ? GameObject.Find(words[1]) : null;
            switch (words[0]) {
                case "click":
                    var button = target == null ? null : target.GetComponent<Button>();
                    // A button that exists but is not interactable is reported the same way as a
                    // missing one.
                    if (button == null || !button.IsInteractable()) {
                        return "no button to click at " + words[1];
                    }
                    button.onClick.Invoke();
                    break;
                case "point":
                    var slider = target == null ? null : target.GetComponent<Slider>();
                    if (slider == null || !slider.IsInteractable()) {
                        return "no slider to point at " + words[1];
                    }
                    var corners = new Vector3[4];
                    slider.GetComponent<RectTransform>().GetWorldCorners(corners);
                    // World corners come in the order bottom-left, top-left, top-right,
                    // bottom-right, so the point is placed along the bottom edge. On a slider from
                    // x -1 to 1, a fraction of 0.25 gives x -0.5. The fraction is not clamped.
                    var data = new PointerEventData(null) { pointerPressRaycast = new RaycastResult() { worldPosition = corners[0] + (corners[3] - corners[0]) * Number(words[2]) } };
                    // The click goes to every handler on the target and on all its children.
                    foreach (var handler in target.GetComponentsInChildren<Component>().OfType<IPointerClickHandler>()) {
                        handler.OnPointerClick(data);
                    }
                    break;
                case "look":
                    // A head held still goes on restarting what it sets off, so it is followed for a second only.
                    GvrViewer.Instance.HeadPose.Orientation = Quaternion.Euler(Number(words[1]), Number(words[2]), 0);
                    Engine.Settle(1);
                    return Screen();
                case "back":
                    // The flag is raised for exactly one frame and then cleared, so the press is
                    // seen once.
                    GvrViewer.Instance.BackButtonPressed = true;
                    Engine.Frame();
                    GvrViewer.Instance.BackButtonPressed = false;
                    break;
                case "wait":
                    // Unlike the commands that fall through, wait prints the screen straight away
                    // without the extra settle.
                    Engine.Run(Number(words[1]));
                    return Screen();
                default:
                    return "commands: click PATH, point PATH FRACTION, look PITCH YAW, back, wait SECONDS, quit";
            }
            // Only click, point and back reach this point.
            Engine.Settle(30);
            return Screen();
        }

        /// <summary>
        /// Uses the invariant culture, so the decimal mark is always "." whatever the locale. Text
        /// that is not a number throws a FormatException.
        /// </summary>
        static float Number(string word) {
            return float.Parse(word, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
