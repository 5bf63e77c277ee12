using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Multicad;
using Multicad.DatabaseServices;
using Reinforcements.Frame;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A copy of the sample drawing, active for one test; typed answers and printed output.</summary>
public class Drawing : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Drawing()
    {
        Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(Folder);
        string path = Path.Combine(Folder, "sample.dwg");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.dwg"), path);
        Document = McDocumentsManager.OpenDocument(path, true);
        Console.SetOut(output);
    }

    public string Folder { get; private set; }
    public McDocument Document { get; private set; }
    public string Output { get { return output.ToString(); } }

    public McObjectId[] All { get { return Document.GetObjects().Select(o => o.ID).ToArray(); } }

    /// <summary>Objects of the drawing whose type is T.</summary>
    public List<T> Objects<T>() where T : McObject { return Document.GetObjects().OfType<T>().ToList(); }

    /// <summary>The frame elements of that strTheType, in drawing order.</summary>
    public List<McObjectId> Elements(string theType)
    {
        return All.Where(id => Utils.GetProperty(id, "strTheType") == theType).ToList();
    }

    public static string Prop(McObjectId id, string name) { return Utils.GetProperty(id, name); }

    public static object Data(McObject obj, string name) { return obj.Cast<McDbEntity>().Data[name]; }

    /// <summary>What the user types at the next prompts.</summary>
    public static void Answer(params string[] lines) { Console.SetIn(new StringReader(string.Join("\n", lines) + "\n")); }

    public void Dispose()
    {
        Console.SetOut(console);
        foreach (McDocument doc in McDocumentsManager.Documents.ToList()) doc.Close();
        Directory.Delete(Folder, true);
    }
}
