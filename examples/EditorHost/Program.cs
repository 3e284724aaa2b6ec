// The start: a console program that plays the engine's and the user's part. It runs the
// [RuntimeInitializeOnLoadMethod] methods as the engine would, opens a project folder, makes the
// editor's classes, hands them the input a user would give, prints what they do, and raises
// Application.quitting before it exits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using PageTurnEditor.Data;
using PageTurnEditor.Data.Banks;
using PageTurnEditor.Export;
using PageTurnEditor.Flow;
using PageTurnEditor.Grid;
using PageTurnEditor.Input;

static class Program
{
    /// <summary>
    /// Printed to standard error, with exit code 2, for an unknown command, too few arguments or a
    /// missing project folder.
    /// </summary>
    const string Usage = "usage: EditorHost validate <project> | migrate <project> | select <project> x0 y0 x1 y1 [selected ids]"
        + " | turn <project> x y [x y ...] | trackpad pinch:<delta>|pinch:end|scroll:precise|scroll:wheel ... | mic [device] [frames]"
        + " | mic-permission [request|settings]";

    // The stand-in device's inputs (stubs/native/TrackpadGestures.c).
    [DllImport("TrackpadGestures")] static extern void TrackpadGestures_FeedPinch(float delta, int active);
    [DllImport("TrackpadGestures")] static extern void TrackpadGestures_FeedScroll(int precise);

    static int Main(string[] args)
    {
        // Parsing and printing use the invariant culture, so float.Parse reads 1.5 with a dot and
        // numbers print with dots whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string command = args.Length > 0 ? args[0] : "";
        // Gives the minimum argument count, command included, for commands that take a project
        // folder; select needs six (select proj 0 0 10 10). Zero skips both checks below.
        int projectArgs = command switch { "validate" => 2, "migrate" => 2, "select" => 6, "turn" => 2, _ => 0 };
        bool known = projectArgs > 0 || command is "trackpad" or "mic" or "mic-permission";
        // && binds tighter than ||, so the folder is checked only for project commands. The length
        // test runs first, so args[1] is never read when it is missing.
        if (!known || args.Length < projectArgs || projectArgs > 0 && !Directory.Exists(args[1]))
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        // Runs each static method marked [RuntimeInitializeOnLoadMethod] in the editor's assembly,
        // with no arguments and in reflection order; the attribute's load type is ignored. This
        // sits outside the try, so a throw here skips the Quit.
        foreach (Type type in typeof(ValidationEngine).Assembly.GetTypes())
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) method.Invoke(null, null);
        try
        {
            switch (command)
            {
                case "validate": Validate(args[1]); break;
                case "migrate": Migrate(args[1]); break;
                case "select": Select(args); break;
                case "turn": Turn(args); break;
                case "trackpad": Trackpad(args); break;
                case "mic": Mic(args); break;
                default: MicPermission(args); break;
            }
            return 0;
        }
        finally
        {
            // Placed in finally so quitting happens whether the command returns or throws. A throw
            // still propagates afterwards instead of returning 0.
            Application.Quit();
        }
    }

    static void Validate(string folder)
    {
        ProjectFolderManager.OpenProject(folder);
        ValidationReport report = ValidationEngine.RunAll();
        foreach (ValidationReport.Entry e in report.Entries)
            Console.WriteLine($"{(e.isError ? "error" : "warning")} {e.code} chapter={e.chapterId} element={e.elementId}: {e.message}");
        Console.WriteLine($"{report.Entries.Count(e => e.isError)} error(s), {report.Entries.Count(e => !e.isError)} warning(s)");
    }

    static void Migrate(string folder)
    {
        StoryRegistry registry = ProjectFolderManager.OpenProject(folder);
        // Saves element_positions and turns itself. SaveAll then writes any other bank the
        // migration changed and skips the rest.
        registry.Save();
        BankManager.Instance.SaveAll();
        foreach (Element e in registry.GetAllElementsEverywhere())
            Console.WriteLine($"{e.id} {e.position} branch={e.branchId}");
    }

    static void Select(string[] args)
    {
        StoryRegistry registry = ProjectFolderManager.OpenProject(args[1]);
        var cards = new CardManager(registry);
        cards.RebuildVisuals();
        var marquee = new MarqueeController(registry, cards);
        // args[2..3] is the drag start and args[4..5] its end; any further arguments are ids that
        // were selected before the drag.
        var end = new Vector2(float.Parse(args[4]), float.Parse(args[5]));
        marquee.Start(new Vector2(float.Parse(args[2]), float.Parse(args[3])), new HashSet<string>(args.Skip(6)));
        int during = marquee.Update(end).Count;
        // Looked up by name while the drag is still open, before Finalize, so the quad's live
        // position and scale can be shown.
        Transform quad = GameObject.Find("MarqueeSelection").transform;
        Console.WriteLine($"during the drag: {during} selected; quad at {quad.position}, scale {quad.localScale}");
        foreach (string id in marquee.Finalize(end).OrderBy(id => id))
            Console.WriteLine(id);
        Console.WriteLine(GameObject.Find("MarqueeSelection") == null ? "quad gone" : "quad still there");
    }

    static void Turn(string[] args)
    {
        StoryRegistry registry = ProjectFolderManager.OpenProject(args[1]);
        var cards = new CardManager(registry);
        var editor = new GameObject("Editor");
        editor.AddComponent<BankManagerBehaviour>();
        editor.AddComponent<PlacementGhost>();
        editor.AddComponent<BubbleManager>().registry = registry;
        editor.AddComponent<TurnThreadRenderer>().registry = registry;
        cards.RebuildVisuals();
        var controller = new TurnCreationController(registry, cards, editor.AddComponent<Camera>());
        controller.StartCreation();
        var pair = new List<string>();
        // Arguments from args[2] on are read as x y pairs, and an unpaired last number is ignored:
        // turn proj 1 2 3 clicks only (1, 2).
        for (int i = 2; i + 1 < args.Length; i += 2)
        {
            var p = new Vector2(float.Parse(args[i]), float.Parse(args[i + 1]));
            // The cursor reaches the point before the click, and the ghost shows whether it may land.
            controller.UpdateGhostBlock(p);
            // Read before the click, since the click may commit the turn and change both values.
            bool pending = controller.IsPending, ghostBlocked = PlacementGhost.Instance.IsBlocked;
            List<string> committed = controller.HandleClick(p);
            pair.AddRange(committed);
            Console.WriteLine($"click {p}: " + (committed.Count > 0 ? "committed " + string.Join(" ", committed)
                : pending ? "blocked" + (ghostBlocked ? " (the ghost showed it)" : "") : "no turn pending"));
        }
        // A turn still waiting for its second click at the end is cancelled rather than left half
        // made.
        if (controller.IsPending)
        {
            controller.Cancel();
            Console.WriteLine("cancelled the pending turn");
        }
        else if (GameObject.Find("TurnThread " + string.Join(" ", pair)) != null)
            Console.WriteLine($"thread: {string.Join(" - ", pair)}; saved");
    }

    static void Trackpad(string[] args)
    {
        foreach (string ev in args.Skip(1))
        {
            if (ev.StartsWith("pinch:"))
            {
                string delta = ev.Substring(6);
                // pinch:end feeds a zero delta with the gesture inactive. Any other suffix is
                // parsed as the delta with the gesture active, so pinch:0.5 feeds (0.5, 1).
                Feed(() => TrackpadGestures_FeedPinch(delta == "end" ? 0f : float.Parse(delta), delta == "end" ? 0 : 1));
                Console.WriteLine($"{ev}: consumed {TrackpadPinchInterop.ConsumePinchDelta()}, pinching {TrackpadPinchInterop.IsPinching()}");
            }
            else if (ev.StartsWith("scroll:"))
            {
                // Only the exact event scroll:precise feeds 1; any other scroll: suffix feeds 0, a
                // wheel.
                Feed(() => TrackpadGestures_FeedScroll(ev == "scroll:precise" ? 1 : 0));
                bool trackpad = TrackpadPinchInterop.ScrollLooksLikeTrackpad(new Vector2(0f, 1f));
                Console.WriteLine($"{ev}: {(trackpad ? "trackpad (pan)" : "wheel (zoom)")}");
            }
            else Console.WriteLine($"{ev}: not an event");
        }
        // A final read with nothing new fed shows what the interop still holds after the last
        // event.
        Console.WriteLine($"nothing fed: consumed {TrackpadPinchInterop.ConsumePinchDelta()}");
    }

    // Without the stand-in library there is no device to feed.
    static void Feed(Action feed)
    {
        // The native call happens inside the lambda, so a missing library surfaces here, and only
        // that exception is swallowed.
        try { feed(); }
        catch (DllNotFoundException) { }
    }

    static void Mic(string[] args)
    {
        string device = args.Length > 1 ? args[1] : "";
        int frames = args.Length > 2 ? int.Parse(args[2]) : 4800;
        Console.WriteLine($"devices: {string.Join(", ", MicCaptureInterop.Devices())}");
        Console.WriteLine($"default: {MicCaptureInterop.DefaultDeviceName()}");
        int started = MicCaptureInterop.Start(device, 10);
        Console.WriteLine($"start \"{device}\": {started}, rate {MicCaptureInterop.Rate}, ring {MicCaptureInterop.RingFrames} frames");
        DateTime deadline = DateTime.UtcNow.AddSeconds(5);
        while (MicCaptureInterop.IsRunning && MicCaptureInterop.Position < frames && DateTime.UtcNow < deadline) Thread.Sleep(10);
        var samples = new float[frames];
        int read = MicCaptureInterop.Read(samples, 0, frames);
        // DefaultIfEmpty makes the peak 0 when no frame was read, because Max over an empty
        // sequence would throw.
        Console.WriteLine($"read {read} of {frames} frames, peak {samples.Take(read).Select(Math.Abs).DefaultIfEmpty(0f).Max():F3}");
        MicCaptureInterop.Stop();
        Console.WriteLine($"running: {MicCaptureInterop.IsRunning}");
    }

    static void MicPermission(string[] args)
    {
        string action = args.Length > 1 ? args[1] : "";
        Console.WriteLine($"status: {MicPermissionInterop.Current}");
        if (action == "request") MicPermissionInterop.Request();
        else if (action == "settings") MicPermissionInterop.OpenSettings();
        // Any action other than request or settings does nothing, yet is still named here:
        // mic-permission foo prints after foo.
        Console.WriteLine($"after {(action == "" ? "nothing" : action)}: {MicPermissionInterop.Current}");
    }
}
