// Stand-in for the GPU display tool configureMosaic.exe, which drives the GPU driver of a Windows
// machine and cannot be had here. Its hardware is the text file displays.txt beside its exe; it
// answers "query gpu", "[--force] test|set GRID [nextgrid GRID]..." and "disable" with one XML
// document on standard output, computed from the words and displays.txt.
namespace ConfigureMosaicStub
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;


    class Display
    {
        public int GPU;
        public int Index;
        public string Type;
        public string Name;
        public List<string> Modes = new List<string>();
        public bool Taken;
    }


    static class Program
    {
        static readonly Dictionary<uint, string> GridFlags = new Dictionary<uint, string>
        {
            { 0x1, "NO_SUCH_DISPLAY" }, { 0x2, "NOT_ENOUGH_DISPLAYS" }, { 0x4, "DISPLAY_COUNT_MISMATCH" },
            { 0x80, "DISPLAY_MODE_NOT_SUPPORTED" },
        };
        static readonly Dictionary<uint, string> GlobalFlags = new Dictionary<uint, string> { { 0x1, "DISPLAY_USED_TWICE" } };

        static readonly XmlDocument Doc = new XmlDocument();
        static readonly List<string> GPUs = new List<string>();
        static readonly List<Display> Displays = new List<Display>();

        static int Main(string[] args)
        {
            try
            {
                Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "displays.txt"));
            }
            catch (Exception e)
            {
                return Answer(Error("Cannot read displays.txt: " + e.Message), 3);
            }

            int i = args.Length > 0 && args[0] == "--force" ? 1 : 0;
            string op = i < args.Length ? args[i] : string.Empty;
            try
            {
                if (op == "query" && args.Length == 2 && args[1] == "gpu")
                    return Answer(Query(), 0);
                // Here disable only prints a success message and changes nothing, not even
                // displays.txt, whereas the real tool turns off the active grids.
                if (op == "disable" && args.Length == i + 1)
                    return Answer(Info(Root("disable", true), "All grids were disabled"), 0);
                if (op == "test" || op == "set")
                    return Check(op, i == 1, args.Skip(i + 1).ToList());
                return Answer(Error("The command or parameters are invalid: unknown operation \"" + string.Join(" ", args) + "\""), 2);
            }
            catch (FormatException e)
            {
                return Answer(Error("The command or parameters are invalid: " + e.Message), 2);
            }
        }

        static void Load(string file)
        {
            foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()))
            {
                string[] w = line.Split(new[] { ' ' }, 4);
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (w[0] == "gpu" && w.Length > 1)
                    GPUs.Add(line.Substring(4).Trim());
                else if (w[0] == "display" && w.Length == 4 && GPUs.Count > 0)
                {
                    Display d = new Display { GPU = GPUs.Count - 1, Type = w[1], Name = w[3] };
                    d.Index = Displays.Count(o => o.GPU == d.GPU);
                    foreach (string m in w[2].Split(','))
                        d.Modes.Add(Mode(m.Split('x', '@'), m));
                    Displays.Add(d);
                }
                else
                    throw new FormatException("line \"" + line + "\"");
            }
        }

        /// <summary>
        /// "W,H,F" or "WxH@F" as "WxH@F" with the numbers read, so that 60 and 60.0 are one mode.
        /// </summary>
        static string Mode(string[] v, string word)
        {
            int w, h;
            double f;
            if (v.Length != 3 || !int.TryParse(v[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out w)
                || !int.TryParse(v[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out h)
                || !double.TryParse(v[2], NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                throw new FormatException("\"" + word + "\"");
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1}@{2}", w, h, f);
        }

        static int[] Numbers(string value, int q, string word)
        {
            string[] v = value.Split(',');
            int[] n = new int[q];
            for (int i = 0; i < q; i++)
                if (v.Length != q || !int.TryParse(v[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out n[i]))
                    throw new FormatException("\"" + word + "\"");
            return n;
        }

        static XmlElement Query()
        {
            XmlElement root = Root("query", null);
            XmlElement gpus = Add(root, "physicalgpus");
            for (int g = 0; g < GPUs.Count; g++)
            {
                XmlElement gpu = Add(gpus, "physgpu");
                gpu.SetAttribute("gpuid", "0x" + (g + 1).ToString("X"));
                Add(gpu, "name").InnerText = GPUs[g];
                XmlElement displays = Add(gpu, "displays");
                foreach (Display d in Displays.Where(o => o.GPU == g))
                {
                    XmlElement display = Add(displays, "display");
                    display.SetAttribute("displayid", "0x" + ((g + 1) * 0x100 + d.Index + 1).ToString("X"));
                    display.SetAttribute("outputid", "0x" + ((g + 1) * 0x10000 + d.Index + 1).ToString("X"));
                    display.SetAttribute("type", d.Type);
                    Add(display, "name").InnerText = d.Name;
                    Add(display, "shortname").InnerText = d.Type + "-" + (d.Index + 1);
                }
            }
            return root;
        }

        /// <summary>
        /// test or set: each grid takes its out= displays, or else the next free ones, and is
        /// checked against them.
        /// </summary>
        static int Check(string op, bool bForce, List<string> words)
        {
            List<List<string>> grids = new List<List<string>> { new List<string>() };
            foreach (string word in words)
                if (word == "nextgrid")
                    grids.Add(new List<string>());
                else
                    grids.Last().Add(word);

            XmlElement xnGrids = Doc.CreateElement("grids");
            uint uAllErrors = 0, uAllWarnings = 0, uGlobal = 0;
            foreach (List<string> grid in grids)
            {
                int rows = 0, cols = 0, rotate = 0;
                string mode = null;
                List<int[]> outs = new List<int[]>();
                foreach (string word in grid)
                {
                    string[] kv = word.Split(new[] { '=' }, 2);
                    string value = kv.Length == 2 ? kv[1] : string.Empty;
                    switch (kv[0])
                    {
                        case "rows": rows = Numbers(value, 1, word)[0]; break;
                        case "cols": cols = Numbers(value, 1, word)[0]; break;
                        case "rotate": rotate = Numbers(value, 1, word)[0]; break;
                        case "res": mode = Mode(value.Split(','), word); break;
                        case "overlap":
                        // overlap and gridPos are only checked to be two comma-separated integers
                        // and are then dropped, so they never change the flags or the answer,
                        // unlike the real tool, where they shape the layout of the grid.
                        case "gridPos": Numbers(value, 2, word); break;
                        case "out": outs.Add(Numbers(value, 2, word)); break;
                        default: throw new FormatException("\"" + word + "\"");
                    }
                }
                if (rows <= 0 || cols <= 0 || mode == null)
                    throw new FormatException("a grid needs rows, cols and res");

                uint uErrors = 0;
                List<Display> lUsed = new List<Display>();
                if (outs.Count > 0)
                {
                    if (outs.Count != rows * cols)
                        uErrors |= 0x4;
                    foreach (int[] o in outs)
                    {
                        Display d = Displays.FirstOrDefault(x => x.GPU == o[0] && x.Index == o[1]);
                        if (d == null)
                        {
                            uErrors |= 0x1;
                            continue;
                        }
                        if (d.Taken)
                            uGlobal |= 0x1;
                        d.Taken = true;
                        lUsed.Add(d);
                    }
                }
                else
                {
                    for (int c = 0; c < rows * cols; c++)
                    {
                        Display d = Displays.FirstOrDefault(x => !x.Taken);
                        if (d == null)
                        {
                            uErrors |= 0x2;
                            break;
                        }
                        d.Taken = true;
                        lUsed.Add(d);
                    }
                }

                XmlElement xnGrid = Add(xnGrids, "grid");
                XmlElement xnFlags = Add(Add(xnGrid, "gridstatus"), "gridflags");
                uint uWarnings = 0;
                if (!(rotate == 0 || rotate == 90 || rotate == 180 || rotate == 270) || lUsed.Any(d => !d.Modes.Contains(mode)))
                {
                    if (bForce)
                        uWarnings |= 0x80;
                    else
                        uErrors |= 0x80;
                    XmlElement xnModes = Add(xnGrid, "displaymodelist");
                    foreach (Display d in lUsed)
                        foreach (string m in d.Modes)
                        {
                            XmlElement xnMode = Add(xnModes, "mode");
                            xnMode.SetAttribute("out", d.GPU + "," + d.Index);
                            xnMode.InnerText = m;
                        }
                }
                AddFlags(xnFlags, "errorflags", uErrors, GridFlags);
                AddFlags(xnFlags, "warningflags", uWarnings, GridFlags);
                uAllErrors |= uErrors;
                uAllWarnings |= uWarnings;
            }
            if (uGlobal != 0)
                AddFlags(Add(Add(xnGrids, "globalstatus"), "globalflags"), "errorflags", uGlobal, GlobalFlags);

            bool bValid = (uAllErrors | uGlobal) == 0;
            XmlElement root = Root(op, bValid);
            root.AppendChild(xnGrids);
            // Here set only adds this info line and applies nothing; the Taken marks last for this
            // run alone, so a later call finds every display free again, whereas the real tool
            // configures the displays.
            if (bValid && op == "set")
                Info(root, grids.Count + " grid(s) applied");
            return Answer(root, bValid && uAllWarnings == 0 ? 0 : 1);
        }

        static void AddFlags(XmlElement parent, string name, uint uFlags, Dictionary<uint, string> names)
        {
            if (uFlags == 0)
                return;
            XmlElement xnFlags = Add(parent, name);
            xnFlags.SetAttribute("flags", "0x" + uFlags.ToString("X"));
            foreach (KeyValuePair<uint, string> flag in names.Where(n => (uFlags & n.Key) != 0))
                Add(xnFlags, "flag").InnerText = flag.Value;
        }

        static XmlElement Root(string name, bool? bValid)
        {
            XmlElement root = Doc.CreateElement(name);
            if (bValid.HasValue)
                root.SetAttribute("valid", bValid.Value ? "1" : "0");
            return root;
        }

        static XmlElement Info(XmlElement root, string text)
        {
            Add(Add(root, "Info"), "info").SetAttribute("infoString", text);
            return root;
        }

        static XmlElement Error(string text)
        {
            XmlElement root = Root("error", null);
            root.InnerText = text;
            return root;
        }

        static XmlElement Add(XmlElement parent, string name)
        {
            XmlElement e = Doc.CreateElement(name);
            parent.AppendChild(e);
            return e;
        }

        static int Answer(XmlElement root, int iExitCode)
        {
            Console.WriteLine("<?xml version=\"1.0\"?>");
            Console.WriteLine(root.OuterXml);
            return iExitCode;
        }
    }
}
