// Stand-in for FastReport .NET, which no registry here serves: only the members this program calls.
// It keeps the report definition (.frx XML), its connections, pages and parameters as the program sets and
// reads them. It renders nothing: Show, ShowPrepared and Design, the viewer and the designer, do nothing.
using FastReport.Data;
using System.Xml.Linq;

namespace FastReport
{
    public enum Language
    {
        CSharp,
        Vb
    }

    public class Report : IDisposable
    {
        private XElement _definition = new XElement("Report");
        private readonly Dictionary<string, object?> _parameters = new Dictionary<string, object?>();

        public string FileName { get; set; } = string.Empty;
        public Dictionary Dictionary { get; } = new Dictionary();
        public List<string> Pages { get; } = new List<string>();

        public void LoadFromString(string definition)
        {
            _definition = XElement.Parse(definition);
            Dictionary.Connections.Clear();
            foreach (XElement connection in _definition.Descendants("MsSqlDataConnection"))
            {
                Dictionary.Connections.Add(new MsSqlDataConnection
                {
                    Name = (string?)connection.Attribute("Name") ?? string.Empty,
                    ConnectionString = (string?)connection.Attribute("ConnectionString") ?? string.Empty,
                    Enabled = (bool?)connection.Attribute("Enabled") ?? true
                });
            }
            Pages.Clear();
            Pages.AddRange(_definition.Elements("ReportPage").Select(e => (string?)e.Attribute("Name") ?? string.Empty));
        }

        public string SaveToString()
        {
            XElement definition = new XElement(_definition);
            // Only the connections are written back into a new Dictionary element, so anything
            // else the loaded Dictionary held is dropped. FastReport's SaveToString serializes the
            // whole report, data sources and parameters included.
            definition.Elements("Dictionary").Remove();
            definition.AddFirst(new XElement("Dictionary", Dictionary.Connections.Select(e => new XElement("MsSqlDataConnection",
                new XAttribute("Name", e.Name), new XAttribute("ConnectionString", e.ConnectionString), new XAttribute("Enabled", e.Enabled)))));
            return definition.ToString();
        }

        public void SetParameterValue(string name, object? value)
        {
            _parameters[name] = value;
        }

        /// <summary>
        /// Returns true without building anything, and the append argument is ignored. FastReport
        /// runs the report engine here and returns whether the preparation succeeded.
        /// </summary>
        public bool Prepare(bool append = false)
        {
            return true;
        }

        public void Show()
        {
        }

        public void ShowPrepared()
        {
        }

        public void Design()
        {
        }

        public void Dispose()
        {
            Pages.Clear();
            Dictionary.Connections.Clear();
            _parameters.Clear();
        }
    }

    public class Dictionary
    {
        public List<DataConnectionBase> Connections { get; } = new List<DataConnectionBase>();
    }
}

namespace FastReport.Data
{
    public class DataConnectionBase
    {
        public string Name { get; set; } = string.Empty;
        public string ConnectionString { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
    }

    public class MsSqlDataConnection : DataConnectionBase
    {
    }
}

namespace FastReport.Design
{
    public class OpenSaveDialogEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public string FileName { get; set; } = string.Empty;
        public object? Data { get; set; }
    }

    public class OpenSaveReportEventArgs : EventArgs
    {
        public OpenSaveReportEventArgs(Report report, string fileName, object? data)
        {
            Report = report;
            FileName = fileName;
            Data = data;
        }

        public Report Report { get; }
        public string FileName { get; }
        public object? Data { get; }
    }
}

namespace FastReport.Utils
{
    using FastReport.Design;

    public class ReportSettings
    {
        public bool ShowProgress { get; set; }
        public Language DefaultLanguage { get; set; }
    }

    public class DesignerSettings
    {
        public bool ShowInTaskbar { get; set; }

#pragma warning disable CS0067 // only the real designer raises them
        public event EventHandler<OpenSaveDialogEventArgs>? CustomOpenDialog;
        public event EventHandler<OpenSaveReportEventArgs>? CustomOpenReport;
        public event EventHandler<OpenSaveDialogEventArgs>? CustomSaveDialog;
        public event EventHandler<OpenSaveReportEventArgs>? CustomSaveReport;
#pragma warning restore CS0067
    }

    public static class Config
    {
        public static ReportSettings ReportSettings { get; } = new ReportSettings();
        public static DesignerSettings DesignerSettings { get; } = new DesignerSettings();
    }
}
