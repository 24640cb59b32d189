// Stand-in for RhinoCommon's command line and its getters, which cannot be had here. Typed
// tokens answer each prompt in turn: points as x,y or x,y,z, numbers, object numbers, options
// (Name or Name=value), Enter and Escape.
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino
{
    public static class RhinoApp
    {
        private static readonly LinkedList<string> s_tokens = new();
        internal static readonly Dictionary<string, Command> Commands = new(StringComparer.OrdinalIgnoreCase);
        // Set by the application: where more typed lines come from (none in a script), and the
        // work to run after each command.
        internal static Func<string> ReadLine;
        internal static Action Idle;

        /// <summary>
        /// Messages go to the console here, not to Rhino's command history window.
        /// </summary>
        public static void WriteLine(string message) => Console.WriteLine(message);

        // Runs each command in the script; a prompt that the script leaves unanswered cancels.
        public static bool RunScript(string script)
        {
            var read = ReadLine;
            ReadLine = null;
            try { return Execute(script); }
            finally { ReadLine = read; }
        }

        internal static bool Execute(string line)
        {
            s_tokens.Clear();
            Push(line);
            bool ok = true;
            while (s_tokens.Count > 0)
            {
                string name = Take();
                if (!Commands.TryGetValue(name, out var command))
                {
                    WriteLine($"Unknown command: {name}");
                    ok = false;
                    continue;
                }
                WriteLine($"Command: {command.EnglishName}");
                ok &= command.Run(RhinoDoc.ActiveDoc, ReadLine == null ? RunMode.Scripted : RunMode.Interactive) == Result.Success;
                Idle?.Invoke();
            }
            return ok;
        }

        internal static void Push(string line)
        {
            foreach (var token in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) s_tokens.AddLast(token);
        }

        internal static void PushFront(string token) => s_tokens.AddFirst(token);

        // The next token; an empty typed line is Enter, and null means nothing more will come.
        internal static string Next()
        {
            if (s_tokens.Count == 0)
            {
                string line = ReadLine?.Invoke();
                if (line == null) return null;
                if (line.Trim().Length == 0) return "Enter";
                Push(line);
            }
            string token = Take();
            Console.WriteLine(token);
            return token;
        }

        private static string Take()
        {
            string token = s_tokens.First.Value;
            s_tokens.RemoveFirst();
            return token;
        }

        internal static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}

namespace Rhino.Input
{
    /// <summary>
    /// Only these seven results exist here, unlike RhinoCommon's GetResult, which has more, such as
    /// Undo, String and Color.
    /// </summary>
    public enum GetResult { NoResult, Cancel, Nothing, Option, Number, Point, Object }
}

namespace Rhino.Input.Custom
{
    public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);

    [Flags]
    public enum GeometryAttributeFilter { None = 0, ClosedCurve = 1 }

    public class OptionToggle
    {
        internal readonly string Off, On;
        public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; Off = offValue; On = onValue; }
        public bool CurrentValue { get; set; }
    }

    public class OptionDouble
    {
        internal readonly double Lower, Upper;
        public OptionDouble(double initialValue, double lowerLimit, double upperLimit) { CurrentValue = initialValue; Lower = lowerLimit; Upper = upperLimit; }
        public double CurrentValue { get; set; }
    }

    public class CommandLineOption
    {
        internal string Name, Value, Prompt;
        internal OptionToggle Toggle;
        internal OptionDouble Double;
        internal string[] List;
        public int CurrentListOptionIndex { get; internal set; }

        internal string Shown =>
            Toggle != null ? $"{Name}={(Toggle.CurrentValue ? Toggle.On : Toggle.Off)}"
            : Double != null ? $"{Name}={Double.CurrentValue.ToString(CultureInfo.InvariantCulture)}"
            : List != null ? $"{Name}={List[CurrentListOptionIndex]}"
            : Value != null ? $"{Name}={Value}" : Name;

        // Takes the option's answer: a value after '=', or the next token where it needs one.
        internal bool Take(string value)
        {
            if (Toggle != null)
            {
                if (value == null) Toggle.CurrentValue = !Toggle.CurrentValue;
                else if (RhinoApp.Is(value, Toggle.On) || RhinoApp.Is(value, Toggle.Off)) Toggle.CurrentValue = RhinoApp.Is(value, Toggle.On);
                else return false;
                return true;
            }
            if (Double == null && List == null)
            {
                if (value != null) RhinoApp.PushFront(value);
                return true;
            }
            if (value == null)
            {
                Console.Write(Double != null ? $"{Name} <{Double.CurrentValue}> ({Prompt}): " : $"{Name} <{List[CurrentListOptionIndex]}> ( {string.Join(" ", List)} ): ");
                value = RhinoApp.Next();
                if (value == null) return false;
            }
            if (Double != null)
            {
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) return false;
                if (number < Double.Lower || number > Double.Upper)
                {
                    RhinoApp.WriteLine($"The value must be from {Double.Lower} to {Double.Upper}.");
                    return false;
                }
                Double.CurrentValue = number;
                return true;
            }
            int index = Array.FindIndex(List, name => RhinoApp.Is(name, value));
            if (index < 0) return false;
            CurrentListOptionIndex = index;
            return true;
        }
    }

    public abstract class GetBaseClass
    {
        private string m_prompt;
        private readonly List<CommandLineOption> m_options = [];
        private double? m_default;
        private bool m_acceptNumber;
        private int m_option = -1;
        private double m_number;
        private protected GetResult m_result;
        private protected bool m_acceptNothing;
        private protected Point3d m_point;

        public void SetCommandPrompt(string prompt) => m_prompt = prompt;
        public int AddOption(string englishOption) => Add(new CommandLineOption { Name = englishOption });
        public int AddOption(string englishName, string englishValue) => Add(new CommandLineOption { Name = englishName, Value = englishValue });
        public int AddOptionDouble(string englishName, ref OptionDouble numberValue, string prompt) =>
            Add(new CommandLineOption { Name = englishName, Double = numberValue, Prompt = prompt });
        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => Add(new CommandLineOption { Name = englishName, Toggle = toggleValue });
        public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) =>
            Add(new CommandLineOption { Name = englishOptionName, List = listValues.ToArray(), CurrentListOptionIndex = listCurrentIndex });
        public void ClearCommandOptions() => m_options.Clear();

        private int Add(CommandLineOption option)
        {
            m_options.Add(option);
            return m_options.Count;
        }

        public int OptionIndex() => m_option;
        public CommandLineOption Option() => m_option > 0 ? m_options[m_option - 1] : null;
        public GetResult Result() => m_result;

        public Result CommandResult() => m_result switch
        {
            GetResult.Cancel => Commands.Result.Cancel,
            GetResult.Nothing => Commands.Result.Nothing,
            GetResult.NoResult => Commands.Result.Failure,
            _ => Commands.Result.Success
        };

        public void SetDefaultNumber(double defaultNumber) => m_default = defaultNumber;
        public void AcceptNothing(bool enable) => m_acceptNothing = enable;
        /// <summary>
        /// The acceptZero argument is ignored here, so a typed 0 is taken as a number. In
        /// RhinoCommon, passing false for acceptZero rejects zero.
        /// </summary>
        public void AcceptNumber(bool enable, bool acceptZero) => m_acceptNumber = enable;
        public double Number() => m_number;
        public Point3d Point() => m_point;
        public RhinoView View() => RhinoDoc.ActiveDoc?.Views.ActiveView;

        // Prints the prompt and takes tokens until one fits: Escape or the end of input cancels,
        // an option is taken, and take handles what the getter itself accepts.
        internal GetResult Read(Func<string, GetResult?> take)
        {
            m_option = -1;
            while (true)
            {
                string shown = m_default.HasValue ? $" <{m_default.Value.ToString(CultureInfo.InvariantCulture)}>" : "";
                if (m_options.Count > 0) shown += $" ( {string.Join(" ", m_options.Select(o => o.Shown))} )";
                Console.Write($"{m_prompt}{shown}: ");
                string token = RhinoApp.Next();
                if (token == null || RhinoApp.Is(token, "Escape")) return m_result = GetResult.Cancel;
                if (RhinoApp.Is(token, "Enter"))
                {
                    if (m_acceptNothing) return m_result = GetResult.Nothing;
                    RhinoApp.WriteLine("Enter is not accepted here.");
                    continue;
                }
                string[] parts = token.Split('=', 2);
                int index = m_options.FindIndex(o => RhinoApp.Is(o.Name, parts[0]));
                if (index >= 0)
                {
                    if (m_options[index].Take(parts.Length > 1 ? parts[1] : null))
                    {
                        m_option = index + 1;
                        return m_result = GetResult.Option;
                    }
                    RhinoApp.WriteLine($"Invalid value for {m_options[index].Name}.");
                    continue;
                }
                var result = take(token);
                if (result.HasValue) return m_result = result.Value;
                if (m_acceptNumber && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out m_number))
                    return m_result = GetResult.Number;
                RhinoApp.WriteLine($"Invalid input: {token}");
            }
        }
    }

    public class GetPointDrawEventArgs : DrawEventArgs
    {
        internal GetPointDrawEventArgs(RhinoDoc doc, DisplayPipeline display, Point3d point) : base(doc, display) { CurrentPoint = point; }
        public Point3d CurrentPoint { get; }
    }

    public class GetPoint : GetBaseClass
    {
        public event EventHandler<GetPointDrawEventArgs> DynamicDraw;

        // The rubber band line a mouse would show; nothing is drawn while points are typed.
        public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) { }
        public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar) { }

        // A typed point is drawn once, as a mouse passing over it would, before it is taken.
        public GetResult Get() => Read(token =>
        {
            var numbers = token.Split(',');
            if (numbers.Length < 2 || numbers.Length > 3) return null;
            var values = new double[3];
            for (int i = 0; i < numbers.Length; i++)
                if (!double.TryParse(numbers[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) return null;
            m_point = new Point3d(values[0], values[1], values[2]);
            var doc = RhinoDoc.ActiveDoc;
            var view = View();
            if (view != null) view.Drawn = new DisplayPipeline();
            DynamicDraw?.Invoke(this, new GetPointDrawEventArgs(doc, view?.Drawn ?? new DisplayPipeline(), m_point));
            return GetResult.Point;
        });
    }

    public class GetObject : GetBaseClass
    {
        private List<RhinoObject> m_picks = [];
        private GetObjectGeometryFilter m_filter;
        private bool m_clearOnEntry = true, m_unselectOnExit = true, m_preSelect = true;

        public ObjectType GeometryFilter { get; set; }
        public GeometryAttributeFilter GeometryAttributeFilter { get; set; }
        /// <summary>
        /// This property is stored but never read in this stub. In RhinoCommon it decides whether
        /// parts of objects can be picked.
        /// </summary>
        public bool SubObjectSelect { get; set; } = true;
        public bool DeselectAllBeforePostSelect { get; set; } = true;

        public void SetCustomGeometryFilter(GetObjectGeometryFilter filter) => m_filter = filter;
        public void EnableClearObjectsOnEntry(bool enable) => m_clearOnEntry = enable;
        public void EnableUnselectObjectsOnExit(bool enable) => m_unselectOnExit = enable;
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) => m_preSelect = enable;

        public ObjRef Object(int index) => new ObjRef(m_picks[index]);
        public ObjRef[] Objects() => m_picks.Select(obj => new ObjRef(obj)).ToArray();

        public GetResult Get() => GetMultiple(1, 1);

        // Selected objects that pass the filters are taken at once; otherwise objects are picked
        // by number until Enter, or until max are picked.
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (m_clearOnEntry) m_picks = [];
            if (m_preSelect)
            {
                var selected = doc.Objects.Items.Where(obj => obj.IsSelected(false) > 0 && Fits(obj)).ToList();
                if (selected.Count >= Math.Max(1, minimumNumber) && (maximumNumber == 0 || selected.Count <= maximumNumber))
                {
                    m_picks = selected;
                    return Exit(GetResult.Object);
                }
            }
            if (DeselectAllBeforePostSelect) doc.Objects.UnselectAll();
            while (maximumNumber == 0 || m_picks.Count < maximumNumber)
            {
                m_acceptNothing = m_picks.Count >= Math.Max(1, minimumNumber);
                var result = Read(token =>
                {
                    var obj = int.TryParse(token, out int number) ? doc.Objects.Items.FirstOrDefault(o => o.Number == number) : null;
                    if (obj == null || m_picks.Contains(obj) || !Fits(obj)) return null;
                    m_picks.Add(obj);
                    obj.Select(true);
                    return GetResult.Object;
                });
                if (result == GetResult.Nothing) break;
                if (result != GetResult.Object) return Exit(result);
            }
            return Exit(GetResult.Object);
        }

        /// <summary>
        /// Any GeometryFilter other than None lets only curves through here, whichever ObjectType
        /// flags are set. RhinoCommon accepts the object kinds named by the flags.
        /// </summary>
        private bool Fits(RhinoObject obj) =>
            (GeometryFilter == ObjectType.None || obj.Geometry is Curve)
            && (!GeometryAttributeFilter.HasFlag(GeometryAttributeFilter.ClosedCurve) || obj.Geometry is Curve { IsClosed: true })
            && (m_filter?.Invoke(obj, obj.Geometry, default) ?? true);

        private GetResult Exit(GetResult result)
        {
            if (m_unselectOnExit) foreach (var obj in m_picks) obj.Select(false);
            return m_result = result;
        }
    }
}
