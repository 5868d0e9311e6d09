/*
 * Exports S7 projects and multiprojects, or TIA projects, into XML files, either from this WPF
 * window or hidden, driven by command-line options. The constructor installs a resolver for
 * embedded assemblies and defers loading the S7 project lists to the dispatcher. It then parses
 * the command line: any recognised option hides the window, runs an export and exits the process.
 * Interactive exports copy their inputs into static fields in Button_Click, run bw_DoWork or
 * bw_DoWorkTIA on a BackgroundWorker, and read isSuccessful and lastError back in
 * bw_RunWorkerCompleted. TIA exports are handed to a separate helper executable, whose exit code
 * GetErrorText turns into a message.
 */
using Siemens.Simit.SimitESConvert;
using Siemens.Simit.SimitESConvertXMLHandler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace XMLTransferTool
{
  public partial class MainWindow : Window
  {
    #region constants

    const string ApplicationName = "HWCNExport";

    #endregion constants

    #region Hidden mode static members

    /// <summary>
    /// Written by the worker handlers and read by bw_RunWorkerCompleted to choose the status text.
    /// </summary>
    static bool isSuccessful = false;
    /// <summary>
    /// Message for the last TIA export's exit code; tbStatusTIA shows it when that export fails.
    /// </summary>
    static string lastError = "";
    /// <summary>
    /// Filled lazily by GetErrorText. Keys are the codes ExportTia returns itself and the helper's
    /// exit codes.
    /// </summary>
    static IDictionary<int, string> errorTexts = new Dictionary<int, string>();
    
    // Temporary data possibly used in hidden mode
    static bool isMulti = false;
    /// <summary>
    /// Selected project captured by Button_Click and read by bw_DoWork on the worker thread.
    /// </summary>
    static S7Project s7P = null;
    static string tempFileName = "";
    /// <summary>
    /// For S7 exports this is the selected project's path. For TIA exports it is the .apNN file,
    /// and bw_DoWorkTIA derives the version from it.
    /// </summary>
    static string tempProjectPath = "";
    static string tempProjectName = "";

    #endregion Hidden mode static members

    #region Window data members

    /// <summary>
    /// RadioButton_Checked switches the combo box between these two lists.
    /// </summary>
    internal List<S7Project> Projects { get { return projects; } }
    internal List<S7Project> MultiProjects { get { return multiprojects; } }

    /// <summary>
    /// Filled by ReadProjects from S7Handler's project and multiproject lists.
    /// </summary>
    List<S7Project> projects = new List<S7Project>();
    List<S7Project> multiprojects = new List<S7Project>();

    /// <summary>
    /// Button_Click replaces this with a fresh worker on each click, so handlers from an earlier
    /// run are not attached again.
    /// </summary>
    BackgroundWorker bw = new BackgroundWorker();

    internal string MyTitle
    {
      get { return (string)GetValue(MyTitleProperty); }
      set { SetValue(MyTitleProperty, value); }
    }

    /// <summary>
    /// Dependency property that stores the MyTitle value.
    /// </summary>
    readonly DependencyProperty MyTitleProperty =
           DependencyProperty.Register("MyTitle", typeof(string),
           typeof(MainWindow), new UIPropertyMetadata(null));
    #endregion Window data members


    public MainWindow()
    {
      // Resolves assemblies the runtime cannot find by loading them from a manifest resource. The
      // resource name is the executing assembly's name, a dot, the requested simple name and
      // ".dll": if this assembly is A and B is requested, it looks for "A.B.dll". It is registered
      // before InitializeComponent so it is already in place when the window's dependencies load.
      AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
      {
        string resource = Assembly.GetExecutingAssembly().GetName().Name + "."
                      + new AssemblyName(args.Name).Name + ".dll";
        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
        {
          // An assembly that is not embedded is left to the runtime's other lookups.
          if (stream == null)
            return null;
          // Sizes the buffer from the stream length, fills it with one Read call, then loads the
          // assembly from those bytes.
          byte[] assemblyData = new byte[stream.Length];
          stream.Read(assemblyData, 0, assemblyData.Length);
          return Assembly.Load(assemblyData);
        }
      };

      InitializeComponent();

      // Initial button/combobox status
      bCreate.IsEnabled = false;
      // All controls stay disabled until the deferred project read below has finished.
      bCreateTIA.IsEnabled = false;
      bClose.IsEnabled = false;
      bCloseTIA.IsEnabled = false;
      cbProjects.IsEnabled = false;
      rbProject.IsChecked = true;

      // Queued at DataBind priority, so this runs only after the constructor returns. In hidden
      // mode Environment.Exit ends the process first, and the lists are never read.
      Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Threading.DispatcherOperationCallback(delegate
      {
        try
        {
          ReadProjects();
          tbStatus.Text = "Ready";
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex);
          tbStatus.Text = "Projects not found.";
        }
        finally
        {
          bCreate.IsEnabled = tbProjectPath.Text.Length > 0 && tbXMLPath.Text.Length > 0;
          bClose.IsEnabled = true;
          bCloseTIA.IsEnabled = true;
          cbProjects.IsEnabled = true;
          // Setting SelectedIndex raises SelectionChanged, and ComboBox_SelectionChanged then
          // fills both path boxes and re-evaluates bCreate.
          if (cbProjects.Items.Count > 0)
          {
            cbProjects.SelectedIndex = 0;
          }
        }
        return true;
      }), null);

      // init GUI
      cbProjects.ItemsSource = Projects;

      // put version number in title
      MyTitle = ApplicationName + " " + XMLHandler.GetVersion();  
      // Placeholder until the deferred callback sets "Ready" or "Projects not found.".
      tbStatus.Text = "Wait ...";
      
      // Check command line arguments and start hidden
      string[] args = Environment.GetCommandLineArgs();
      // 0 means interactive, 1 to 3 are passed to S7Handler.DoHiddenAction, and 7 is a TIA export.
      // The checks are not exclusive and later arguments overwrite earlier ones.
      // "-readprojectlist" also starts with "-readproject", so it first sets 1 and then 3. A mode
      // switch that comes after -TiaDllPath: replaces 7.
      int option = 0;
      string projectName = "";
      string projectPath = "";
      string fileName = "";
      string tiaDllPath = "";
      // Counts -file:, -project: and -TiaDllPath: but not -path:. TIA mode needs a count of
      // exactly 3, as with "-file:a.xml -project:p.ap15 -TiaDllPath:x.dll". Repeats also count:
      // two -file: arguments plus -TiaDllPath: make 3 with no project, and ExportTia then returns
      // 1.
      int argsCount = 0;
      foreach (var arg in args)
      {
        if (arg.StartsWith("-readproject"))
        {
          option = 1;	// readproject
        }
        if (arg.StartsWith("-readmultiproject"))
        {
          option = 2;	// readmultiproject
        }
        if (arg.StartsWith("-readprojectlist"))
        {
          option = 3;	// readprojectlist
        }
        if (arg.StartsWith("-file:"))
        {
          fileName = arg.Replace("-file:", "");
          argsCount++;
        }
        if (arg.StartsWith("-project:"))
        {
          projectName = arg.Replace("-project:", "");
          argsCount++;
        }
        if (arg.StartsWith("-path:"))
        {
          projectPath = arg.Replace("-path:", "");
        }
        if (arg.StartsWith("-TiaDllPath:"))
        {
          tiaDllPath = arg.Replace("-TiaDllPath:", "");
          option = 7;	// TIA project
          argsCount++;
        }
      }

      if (option != 0)
      {
        // Hidden mode never shows the window; every branch below ends the process.
        this.Visibility = Visibility.Hidden;
        if (option == 7)
        {
          // In the TIA case, -project: is the path of the TIA project file, as UsageTia says.
          if (argsCount == 3)
            Environment.Exit(ExportTia(projectName, fileName, tiaDllPath));
          else
          {
            UsageTia(args);
            Environment.Exit(-1);
          }
        }
        else
        {
          // Options 1 to 3 are handled by S7Handler; projectPath is used only here.
          S7Handler.DoHiddenAction(option, projectName, projectPath, fileName);
        }
        Environment.Exit(0);
      }
    }

    /// <summary>
    /// Prints every received argument with its index, then the arguments TIA mode expects.
    /// </summary>
    private static void UsageTia(string[] args)
    {
      Console.WriteLine("Missing Argument!");
      Console.WriteLine("Args:");
      int count = 0;
      foreach (var arg in args)
        Console.WriteLine("Args[" + count++ + "] : " + arg);

      Console.WriteLine();
      Console.WriteLine(" -file:Datei1             Name der zu erzeugenden XML Datei.");
      Console.WriteLine("                          Absoluter Pfad auf die *.xml Datei.");
      Console.WriteLine(" -project:Project1        Name des zu analysierenden TIA Projektes.");
      Console.WriteLine("                          Absoluter Pfad auf die *.apxx Datei.");
      Console.WriteLine(" -TiaDllPath:Path1        Location of Siemens.Enginiering.dll.");
    }

    /// <summary>
    /// Checks its inputs in a fixed order and returns the first failing code, 1 to 6; these codes
    /// match the keys in GetErrorText. Otherwise it starts the helper without a visible window,
    /// waits for it and returns the helper's exit code. Quotes are removed from each path before it
    /// is wrapped in quotes, so a path cannot end its argument early. For example, C:\out\a.xml
    /// becomes -file:"C:\out\a.xml".
    /// </summary>
    private static int ExportTia(string pathTia, string pathXml, string pathTiaDll)
    {
      string exeTias = "HWCNExport_TIAV14.exe";
      if (String.IsNullOrEmpty(pathTia))
        return 1;
      if (String.IsNullOrEmpty(pathTiaDll))
        return 2;
      if (String.IsNullOrEmpty(pathXml))
        return 3;
      // The helper name is relative, so File.Exists and Process.Start resolve it against the
      // current working directory.
      if (!File.Exists(exeTias))
        return 4;
      if (!File.Exists(pathTia))
        return 5;
      if (!File.Exists(pathTiaDll))
        return 6;

      string cmdLine = " -file:\"" + pathXml.Replace("\"", "") + "\" -project:\"" + pathTia.Replace("\"", "") + "\" -TiaDllPath:\"" + pathTiaDll.Replace("\"", "") + "\"";
      System.Diagnostics.ProcessStartInfo startInfo = new ProcessStartInfo(exeTias, cmdLine);
      startInfo.WindowStyle = ProcessWindowStyle.Hidden;
      Trace.WriteLine("HWCNExport, starting " + startInfo.FileName + " " + startInfo.Arguments);

      Process exeCmd = System.Diagnostics.Process.Start(startInfo);
      // Blocks the calling thread until the helper exits. In interactive mode that is the worker
      // thread; in hidden mode it is the UI thread, inside the constructor.
      exeCmd.WaitForExit();
      int exitCode = exeCmd.ExitCode;

      try
      {
        string stdOut = "";
        while (!exeCmd.StandardOutput.EndOfStream)
          stdOut += exeCmd.StandardError.ReadToEnd();

        string stdErr = "";
        while (!exeCmd.StandardError.EndOfStream)
          stdErr += exeCmd.StandardError.ReadToEnd();
      }
      catch { }

      return exitCode;
    }

    /// <summary>
    /// Tries to load every manifest resource as an assembly and prints the namespace of each of its
    /// types. Resources that do not load as assemblies are skipped by the catch.
    /// </summary>
    void getEmbeddedResourceNamespaces()
    {
      // get list of all resources
      Assembly assembly = Assembly.GetExecutingAssembly();
      var resourceNames = new List<string>(assembly.GetManifestResourceNames());

      // get namespace for resource
      foreach (var resource in resourceNames)
      {
        using (Stream stream = assembly.GetManifestResourceStream(resource))
        {
          byte[] assemblyData = new byte[stream.Length];
          stream.Read(assemblyData, 0, assemblyData.Length);
          try
          {
            Assembly resourceAssembly = Assembly.Load(assemblyData);
            foreach (Type t in resourceAssembly.GetTypes())
            {
              Console.WriteLine("\tNamespace for '{0}' is '{1}'", t.Name, t.Namespace);
            }
          }
          catch { continue; }
        }
      }
    }


    #region worker thread

    /// <summary>
    /// Raised on the UI thread once a worker ends. It re-enables every control, including the radio
    /// buttons, which the DoWork handlers leave disabled. Both status boxes are set whichever kind
    /// of export ran.
    /// </summary>
    private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      bCreateTIA.IsEnabled = true;
      bCreate.IsEnabled = true;
      bClose.IsEnabled = true;
      bCloseTIA.IsEnabled = true;
      cbProjects.IsEnabled = true;
      rbProject.IsEnabled = true;
      rbMultiProject.IsEnabled = true;
      tbStatus.Text = isSuccessful ? "Export successful." : "Export not successful.";
      tbStatusTIA.Text = isSuccessful ? "Export successful." : lastError;
    }

    /// <summary>
    /// Runs on the worker thread. In multiproject mode every object from ReadS7MultiProjectFromES
    /// goes into one XMLHandler configuration; in single mode one object does. Both paths write
    /// with ApplicationName. Exceptions are caught so that bw_RunWorkerCompleted sees isSuccessful
    /// as false.
    /// </summary>
    void bw_DoWork(object sender, DoWorkEventArgs e)
    {
      if (isMulti)
      {
        try
        {
          XMLHandler xml = new XMLHandler(tempFileName, false);
          foreach (var obj in S7Handler.ReadS7MultiProjectFromES(s7P.projectname, s7P.projectpath))
          {
            xml.Configuration.AddObject(obj);
          }
          xml.WriteTo(ApplicationName);
          isSuccessful = true;
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex);
          isSuccessful = false;
        }
        finally
        {
          // The controls belong to the UI thread.
          Dispatcher.Invoke(new Action(delegate
          {
            bCreate.IsEnabled = true;
            bClose.IsEnabled = true;
            bCloseTIA.IsEnabled = true;
            cbProjects.IsEnabled = true;
          }));
        }
      }
      else
      {
        try
        {
          XMLObject newObj = S7Handler.ReadS7ProjectFromES(s7P.projectname, s7P.projectpath);
          XMLHandler xml = new XMLHandler(tempFileName, false);
          xml.Configuration.AddObject(newObj);
          xml.WriteTo(ApplicationName);
          isSuccessful = true;
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex);
          isSuccessful = false;
        }
        finally
        {
          // Unlike the multiproject branch, this one also re-enables bCreateTIA.
          Dispatcher.Invoke(new Action(delegate
          {
            bCreate.IsEnabled = true;
            bClose.IsEnabled = true;
            bCreateTIA.IsEnabled = true;
            bCloseTIA.IsEnabled = true;
            cbProjects.IsEnabled = true;
          }));
        }
      }
    }

    string GetTiaDllPath(int version)
    {
      string tiaDllPath = null;
      try
      {
        string tiaSubPath = @"SOFTWARE\Wow6432Node\Siemens\Automation\Openness\" + version + ".0\\PublicAPI\\14.0.1.0";
        var tiaRegPath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(tiaSubPath);
        if (tiaRegPath != null)
        {
          tiaDllPath = tiaRegPath.GetValue("Siemens.Engineering").ToString();
          Trace.WriteLine("HWCNExport, TIA dll: " + tiaDllPath);
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine("HWCNExport, lookup Siemens.Engineering.dll: " + ex.Message);
        tiaDllPath = null;
      }

      return tiaDllPath;
    }

    /// <summary>
    /// Fills the table on the first call. An unknown code is added as "Unknown error: N", so later
    /// lookups of it find an entry; code 7, for example, gives "Unknown error: 7".
    /// </summary>
    string GetErrorText(int err)
    {
      if (errorTexts.Count == 0)
      {
        errorTexts.Add(0, "No errors");
        errorTexts.Add(1, "TIA project path not set");
        errorTexts.Add(2, "TIA Openness dll path not set");
        errorTexts.Add(3, "Export xml path not set");
        errorTexts.Add(4, "TIA HWCN export helper does not exist or not found");
        errorTexts.Add(5, "TIA project does not exist or not found");
        errorTexts.Add(6, "TIA Openness dll does not exist or not found");
        errorTexts.Add(10, "Invalid arguments");
        errorTexts.Add(11, "Can not create app domain with TIA path");
        errorTexts.Add(12, "Can not create an app instance from assembly");
        errorTexts.Add(19, "TIA HWCN Export, general error");
        errorTexts.Add(20, "TIA project already opened, close before export");
        errorTexts.Add(21, "TIA security exception, add current user to 'Siemens TIA Openness' group");
        errorTexts.Add(22, "TIA project possibly opened by unknown instance");
        errorTexts.Add(25, "TIA exception during export");
        errorTexts.Add(26, "General exception during export");
      }
      if (!errorTexts.Keys.Contains(err))
        errorTexts.Add(err, "Unknown error: " + err);

      return errorTexts[err];
    }

    void bw_DoWorkTIA(object sender, DoWorkEventArgs e)
    {
      // The version is the text after the last ".ap": "C:\p\Plant.ap15" gives "15", which parses
      // to 15. If parsing fails, version stays 0.
      string tiaVersion = tempProjectPath.Substring(tempProjectPath.LastIndexOf(".ap") + 3);
      int version = 0;
      Int32.TryParse(tiaVersion, out version);

      // A null dll path makes ExportTia return 2, unless the empty project path already returned
      // 1.
      var hwcnExportExitVal = ExportTia(tempProjectPath, tempFileName, GetTiaDllPath(version));
      lastError = GetErrorText(hwcnExportExitVal); 
      isSuccessful = hwcnExportExitVal == 0;
      Dispatcher.Invoke(new Action(delegate { tbStatusTIA.Text = isSuccessful ? "Export successful." : lastError; }));
    }

    #endregion worker thread

    /// <summary>
    /// Shared by bCreate and bCreateTIA. It disables every control, then copies the inputs into
    /// static fields, because the worker reads only those fields. When bCreate is clicked with
    /// nothing selected, no DoWork handler is attached; the worker still runs and only
    /// bw_RunWorkerCompleted reports the result.
    /// </summary>
    void Button_Click(object sender, RoutedEventArgs e)
    {
      bCreate.IsEnabled = false;
      bCreateTIA.IsEnabled = false;
      bClose.IsEnabled = false;
      bCloseTIA.IsEnabled = false;
      cbProjects.IsEnabled = false;
      rbProject.IsEnabled = false;
      rbMultiProject.IsEnabled = false;
      tbStatus.Text = "Exporting ...";
      // Cleared so that a run without a DoWork handler is not shown with an earlier result.
      isSuccessful = false;

      bw = new BackgroundWorker();
      if (sender == bCreate)
      {
        s7P = (S7Project)cbProjects.SelectedItem;
        if (s7P != null)
        {
          // IsChecked is a nullable bool, so comparing it with true treats null as unchecked.
          isMulti = rbMultiProject.IsChecked == true;
          tempFileName = tbXMLPath.Text;
          tempProjectPath = s7P.projectpath;
          tempProjectName = s7P.projectname;
          bw.DoWork += new DoWorkEventHandler(bw_DoWork);
        }
        else Siemens.Simit.Logging.Log.Basic.Err("No S7 project selected", false);
      }
      else if (sender == bCreateTIA)
      {
        tempFileName = tbXMLPathTIA.Text;
        tempProjectPath = tbProjectPathTIA.Text;
        tempProjectName = "";

        // The two parameters fill {0} and {1} through string.Format.
        Siemens.Simit.Logging.Log.Basic.Verb("HWCNExport, xmlFile: {0}, TIA project: {1}", tempFileName, tempProjectPath, false);

        bw.DoWork += new DoWorkEventHandler(bw_DoWorkTIA);
        tbStatusTIA.Text = "Working...";
      }

      Siemens.Simit.Logging.Log.Basic.Verb("File    Name : " + tempFileName, false);
      Siemens.Simit.Logging.Log.Basic.Verb("Project Path : " + tempProjectPath, false);
      Siemens.Simit.Logging.Log.Basic.Verb("Project Name : " + tempProjectName, false);

      // Attached for both export kinds, so the controls are re-enabled whichever path ran.
      bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
      bw.RunWorkerAsync();
    }

    /// <summary>
    /// Shows the selected project's path and builds a default XML path from the application base
    /// directory plus the project name: "C:\Tools\" and "Plant1" give "C:\Tools\Plant1.xml".
    /// </summary>
    void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        S7Project s7p = (S7Project)cbProjects.SelectedItem;
        if (s7p != null)
        {
          tbProjectPath.Text = s7p.projectpath;
          tbXMLPath.Text = System.AppDomain.CurrentDomain.BaseDirectory + s7p.projectname + ".xml";
          tbStatus.Text = "Ready";
          bCreate.IsEnabled = tbProjectPath.Text.Length > 0 && tbXMLPath.Text.Length > 0;
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
    }

    /// <summary>
    /// Entries missing either Name or Path are skipped; &amp;&amp; checks Path only when Name was
    /// found.
    /// </summary>
    void ReadProjects()
    {
      foreach (XMLObject xo in S7Handler.ReadS7ProjectList())
      {
        string pn = "";
        string pp = "";
        if (xo.GetAttribute("Name", out pn) && xo.GetAttribute("Path", out pp))
        {
          S7Project p = new S7Project();
          p.projectname = pn;
          p.projectpath = pp;
          projects.Add(p);
        }
      }

      foreach (XMLObject xo in S7Handler.ReadS7MultiProjectList())
      {
        string pn = "";
        string pp = "";
        if (xo.GetAttribute("Name", out pn) && xo.GetAttribute("Path", out pp))
        {
          S7Project p = new S7Project();
          p.projectname = pn;
          p.projectpath = pp;
          multiprojects.Add(p);
        }
      }
    }

    /// <summary>
    /// Environment.Exit ends the process at once, even while a worker is still running.
    /// </summary>
    private void bClose_Click(object sender, RoutedEventArgs e)
    {
      Environment.Exit(0);
    }

    /// <summary>
    /// Both radio buttons share this handler; the combo box then lists the matching collection.
    /// </summary>
    private void RadioButton_Checked(object sender, RoutedEventArgs e)
    {
      if (sender == rbProject) cbProjects.ItemsSource = Projects;
      if (sender == rbMultiProject) cbProjects.ItemsSource = MultiProjects;
    }

    /// <summary>
    /// Ends the whole process instead of letting only the window close.
    /// </summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      Environment.Exit(0);
    }

    #region button File...

    /// <summary>
    /// Shared by three browse buttons. Each dialog opens on the current text, and the text changes
    /// only when the user confirms (ShowDialog returns true).
    /// </summary>
    private void bBrowse_Click(object sender, RoutedEventArgs e)
    {
      if (sender == bBrowseSource)
      {
        var dlg = new Microsoft.Win32.OpenFileDialog();
        dlg.FileName = tbProjectPathTIA.Text;
        // These .ap14 to .ap19 extensions match what bw_DoWorkTIA parses as the version number.
        dlg.Filter = "TIA VXX Projects(.ap?)|*.ap14;*.ap15;*.ap16;*.ap17;*.ap18;*.ap19";
        if (dlg.ShowDialog() == true)
          tbProjectPathTIA.Text = dlg.FileName;
      }
      else if (sender == bBrowseTarget)
      {
        var dlg = new Microsoft.Win32.SaveFileDialog();
        dlg.FileName = tbXMLPathTIA.Text;
        dlg.Filter = "Config Files (.xml)|*.xml";
        if (dlg.ShowDialog() == true)
          tbXMLPathTIA.Text = dlg.FileName;
      }
      else if (sender == bBrowse)
      {
        var dlg = new Microsoft.Win32.SaveFileDialog();
        dlg.FileName = tbXMLPath.Text;
        dlg.Filter = "Config Files (.xml)|*.xml";
        if (dlg.ShowDialog() == true)
          tbXMLPath.Text = dlg.FileName;
      }
    }
    #endregion button File...


    /// <summary>
    /// These four handlers keep each Create button enabled only while both of its path boxes are
    /// non-empty.
    /// </summary>
    private void tbXMLPath_TextChanged(object sender, TextChangedEventArgs e)
    {
      bCreate.IsEnabled = tbProjectPath.Text.Length > 0 && tbXMLPath.Text.Length > 0;
    }

    private void tbProjectPath_TextChanged(object sender, TextChangedEventArgs e)
    {
      bCreate.IsEnabled = tbProjectPath.Text.Length > 0 && tbXMLPath.Text.Length > 0;
    }

    private void tbProjectPathTIA_TextChanged(object sender, TextChangedEventArgs e)
    {
      bCreateTIA.IsEnabled = tbProjectPathTIA.Text.Length > 0 && tbXMLPathTIA.Text.Length > 0;
    }

    private void tbXMLPathTIA_TextChanged(object sender, TextChangedEventArgs e)
    {
      bCreateTIA.IsEnabled = tbProjectPathTIA.Text.Length > 0 && tbXMLPathTIA.Text.Length > 0;
    }


  }
  /// <summary>
  /// ToString returns projectname, so the combo box shows project names; ReadProjects replaces the
  /// default field values.
  /// </summary>
  public class S7Project
  {
    public override string ToString()
    {
      return projectname;
    }

    public string projectname = "Test";
    public string projectpath = "Path";
  }
}
