// Plain stand-ins for the few of Rhino's own commands that batting is made and edited with, and
// no more: curves, selection, a listing, transforms, grips, files, a capture of the top view, and
// Grasshopper's canvas for one component at a time.
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RhinoApplication
{
    internal class BuiltIn(string name, Func<RhinoDoc, Result> run) : Command
    {
        public override string EnglishName => name;
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => run(doc);
    }

    internal static class BuiltIns
    {
        internal static IEnumerable<Command> All() =>
        [
            new BuiltIn("Polyline", doc => Add(doc, Points(out bool close), points => new PolylineCurve(close ? [.. points, points[0]] : points))),
            new BuiltIn("Curve", doc => Add(doc, Points(out bool close), points => NurbsCurve.Create(close, 3, points))),
            new BuiltIn("SelAll", doc => Each(doc.Objects.Items, obj => obj.Select(true))),
            new BuiltIn("SelNone", doc => Each(doc.Objects.Items, obj => obj.Select(false))),
            new BuiltIn("List", doc => Each(doc.Objects.Items, obj => RhinoApp.WriteLine(Listed(obj)))),
            new BuiltIn("Move", doc => Transformed(doc, false, () => Point("Point to move from") is Point3d from && Point("Point to move to") is Point3d to ? Transform.Translation(to - from) : null)),
            new BuiltIn("Copy", doc => Transformed(doc, true, () => Point("Point to copy from") is Point3d from && Point("Point to copy to") is Point3d to ? Transform.Translation(to - from) : null)),
            new BuiltIn("Scale", doc => Transformed(doc, false, () => Point("Origin point") is Point3d origin && Number("Scale factor") is double factor ? Transform.Scale(origin, factor) : null)),
            new BuiltIn("Mirror", doc => Transformed(doc, false, () => Point("Start of mirror plane") is Point3d a && Point("End of mirror plane") is Point3d b
                ? Transform.Mirror(new Plane(a, Vector3d.CrossProduct(b - a, Vector3d.ZAxis))) : null)),
            new BuiltIn("PointsOn", doc => Each(Pick("Select objects to turn points on"), obj => obj.GripsOn = true)),
            new BuiltIn("PointsOff", doc => Each(Pick("Select objects to turn points off"), obj => obj.GripsOn = false)),
            new BuiltIn("MoveGrip", MoveGrip),
            new BuiltIn("Save", doc => Name("File to save") is string path ? Save(doc, path) : Result.Cancel),
            new BuiltIn("Open", doc => Name("File to open") is string path ? Open(path) : Result.Cancel),
            new BuiltIn("ViewCapture", doc => Name("File to save the top view to") is string path ? Capture(doc, path) : Result.Cancel),
            new BuiltIn("Grasshopper", Solve),
        ];

        private static Result Each(IEnumerable<RhinoObject> objects, Action<RhinoObject> action)
        {
            if (objects == null) return Result.Cancel;
            foreach (var obj in objects.ToList()) action(obj);
            RhinoDoc.ActiveDoc.Views.Redraw();
            return Result.Success;
        }

        private static Result Add(RhinoDoc doc, List<Point3d> points, Func<List<Point3d>, Curve> curve)
        {
            if (points == null) return Result.Cancel;
            doc.Objects.AddCurve(curve(points));
            return Result.Success;
        }

        // Points until Enter, which takes two or more, or Close, which takes three or more.
        private static List<Point3d> Points(out bool close)
        {
            var points = new List<Point3d>();
            while (true)
            {
                var get = new GetPoint();
                get.SetCommandPrompt(points.Count == 0 ? "Start of curve" : "Next point. Press Enter when done");
                get.AcceptNothing(points.Count >= 2);
                if (points.Count >= 3) get.AddOption("Close");
                var result = get.Get();
                close = result == GetResult.Option;
                if (result == GetResult.Point) points.Add(get.Point());
                else return result == GetResult.Nothing || close ? points : null;
            }
        }

        private static Point3d? Point(string prompt)
        {
            var get = new GetPoint();
            get.SetCommandPrompt(prompt);
            return get.Get() == GetResult.Point ? get.Point() : null;
        }

        private static double? Number(string prompt)
        {
            var get = new GetPoint();
            get.SetCommandPrompt(prompt);
            get.AcceptNumber(true, false);
            return get.Get() == GetResult.Number ? get.Number() : null;
        }

        private static string Name(string prompt)
        {
            Console.Write($"{prompt}: ");
            string name = RhinoApp.Next();
            return name == "Enter" || name == "Escape" ? null : name;
        }

        private static List<RhinoObject> Pick(string prompt, int count = 0)
        {
            var get = new GetObject();
            get.SetCommandPrompt(prompt);
            return get.GetMultiple(1, count) == GetResult.Object ? get.Objects().Select(objRef => objRef.Object()).ToList() : null;
        }

        // Each object's number, id, curve kind and point count, and its user data's values.
        private static string Listed(RhinoObject obj)
        {
            var curve = (Curve)obj.Geometry;
            string data = string.Join("; ", curve.UserData.Items.Select(item => item.Description + ": " + string.Join(", ", item.GetType().GetProperties()
                .Where(p => p.DeclaringType == item.GetType() && p.Name != "Description" && p.Name != "ShouldWrite")
                .Select(p => (p.Name, Value: p.GetValue(item))).Where(v => v.Value is not (null or GeometryBase or IEnumerable) || v.Value is string).Select(v => $"{v.Name}={v.Value}"))));
            return $"{obj.Number} {obj.Id} {curve.GetType().Name} {curve.ToNurbsCurve().Points.Count} {data}";
        }

        private static Result Transformed(RhinoDoc doc, bool copy, Func<Transform?> ask)
        {
            var objects = Pick(copy ? "Select objects to copy" : "Select objects to transform");
            if (objects == null || ask() is not Transform transform) return Result.Cancel;
            foreach (var obj in objects)
            {
                var curve = (Curve)obj.Geometry.Duplicate();
                curve.Transform(transform);
                if (!copy) doc.Objects.Replace(obj.Id, curve);
                else doc.Objects.AddCurve(curve, new ObjectAttributes());
            }
            doc.Views.Redraw();
            return Result.Success;
        }

        // The view is drawn once with the grips' live preview; then the grips' new geometry
        // replaces the object and its grips come on again.
        private static Result MoveGrip(RhinoDoc doc)
        {
            var obj = Pick("Select an object with its points on", 1)?.Single();
            if (obj?.Grips == null || Number("Grip index") is not double index || index < 0 || index >= obj.Grips.Items.Count || Point("New location") is not Point3d point)
                return Result.Cancel;
            obj.Grips.Grip((int)index).CurrentLocation = point;
            doc.Views.ActiveView.Drawn = doc.Views.Draw();
            if (obj.Grips.Build() is Curve curve) doc.Objects.Replace(obj.Id, curve);
            obj.GripsOn = true;
            return Result.Success;
        }

        // Each object's id and geometry, then each user data that asks to be written, found
        // again on opening by its class's Guid.
        private static Result Save(RhinoDoc doc, string path)
        {
            using var stream = File.Create(path);
            var archive = new BinaryArchiveWriter(stream);
            archive.WriteInt(doc.Objects.Items.Count);
            foreach (var obj in doc.Objects.Items)
            {
                archive.WriteGuid(obj.Id);
                archive.WriteGeometry(obj.Geometry);
                var written = obj.Geometry.UserData.Items.Where(item => item.ShouldWrite).ToList();
                archive.WriteInt(written.Count);
                foreach (var item in written)
                {
                    archive.WriteGuid(item.GetType().GUID);
                    item.WriteTo(archive);
                }
            }
            return Result.Success;
        }

        private static Result Open(string path)
        {
            var types = Program.Loaded.SelectMany(assembly => assembly.GetTypes()).Where(typeof(UserData).IsAssignableFrom).ToList();
            using var stream = File.OpenRead(path);
            var archive = new BinaryArchiveReader(stream);
            var doc = new RhinoDoc();
            for (int i = 0, count = archive.ReadInt(); i < count; i++)
            {
                var attributes = new ObjectAttributes { ObjectId = archive.ReadGuid() };
                var curve = (Curve)archive.ReadGeometry();
                for (int j = 0, items = archive.ReadInt(); j < items; j++)
                {
                    var guid = archive.ReadGuid();
                    var item = (UserData)Activator.CreateInstance(types.Single(type => type.GUID == guid));
                    if (item.ReadFrom(archive)) curve.UserData.Add(item);
                }
                doc.Objects.AddCurve(curve, attributes);
            }
            return Result.Success;
        }

        // An SVG of the top view: the curves, and what the conduits and grips drew, dashed where
        // a pattern was given.
        private static Result Capture(RhinoDoc doc, string path)
        {
            doc.Views.Redraw();
            var curves = new DisplayPipeline();
            foreach (var obj in doc.Objects.Items) curves.DrawCurve((Curve)obj.Geometry, System.Drawing.Color.Black);
            var drawn = curves.Items.Concat(doc.Views.ActiveView.Drawn.Items).ToList();
            var all = drawn.SelectMany(d => d.Points).DefaultIfEmpty().ToList();
            double left = all.Min(p => p.X) - 1, top = all.Max(p => p.Y) + 1;
            string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);
            var lines = drawn.Select(d => $"<{(d.Close ? "polygon" : "polyline")} points=\"{string.Join(" ", d.Points.Select(p => F(p.X - left) + "," + F(top - p.Y)))}\" "
                + $"fill=\"none\" stroke=\"rgb({d.Color.R},{d.Color.G},{d.Color.B})\" stroke-width=\"0.02\"{(d.Pattern == 0 ? "" : " stroke-dasharray=\"0.1 0.1\"")}/>");
            File.WriteAllLines(path, [$"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 {F(all.Max(p => p.X) - left + 1)} {F(top - all.Min(p => p.Y) + 1)}\">", .. lines, "</svg>"]);
            return Result.Success;
        }

        // Places a component by name or nickname, takes each input in order, solves once, and
        // bakes what it made when asked.
        private static Result Solve(RhinoDoc doc)
        {
            string name = Name("Component");
            var component = Program.Loaded.SelectMany(assembly => assembly.GetTypes())
                .Where(t => !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t))
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .FirstOrDefault(c => RhinoApp.Is(c.Name, name) || RhinoApp.Is(c.NickName, name));
            if (component == null) return Result.Cancel;
            var data = new List<object>[component.Inputs.Count];
            for (int i = 0; i < data.Length; i++)
            {
                var input = component.Inputs[i];
                if (Name($"{input.Name} ({input.Type.Name}{(input.Access == GH_ParamAccess.list ? " list" : "")}, Enter leaves it empty)") is not string token)
                    data[i] = [];
                else if ((data[i] = Parse(doc, input, token)) == null) return Result.Cancel;
            }
            var outputs = component.Solve(data);
            foreach (var message in component.Messages) RhinoApp.WriteLine($"{message.Level}: {message.Text}");
            for (int i = 0; i < outputs.Length; i++) RhinoApp.WriteLine($"{component.Outputs[i].Name}: {outputs[i].Count}");
            if (!RhinoApp.Is(Name("Bake or Enter"), "Bake")) return Result.Success;
            var ids = new List<Guid>();
            component.BakeGeometry(doc, ids);
            RhinoApp.WriteLine($"{ids.Count} objects baked.");
            return Result.Success;
        }

        // A curve is an object's number, a list's items are separated by commas, and an integer
        // may be one of its named values.
        private static List<object> Parse(RhinoDoc doc, Parameter input, string token)
        {
            var values = new List<object>();
            foreach (string item in token.Split(','))
            {
                object value = input.Type == typeof(Curve) ? doc.Objects.Items.FirstOrDefault(o => o.Number.ToString() == item)?.Geometry.Duplicate()
                    : input.Type == typeof(bool) ? (bool.TryParse(item, out bool b) ? b : null)
                    : input.Type == typeof(int) ? (int.TryParse(item, out int n) ? n : input.Param is Param_Integer p && p.NamedValues.TryGetValue(item, out n) ? n : null)
                    : double.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : null;
                if (value == null) return null;
                values.Add(value);
            }
            return values;
        }
    }
}
