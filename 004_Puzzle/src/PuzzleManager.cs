/*
 * Runs a tangram puzzle game on a fixed 1024x768 canvas. When the control loads, it reads
 * config.xml into a ConfigXmlLoader and turns each "*.config" file that has a "tangrams" root into
 * a PuzzleModel. It then shows puzzles one at a time by index. When a dragged piece comes to rest,
 * its position and angle are copied into its model and tested against the current puzzle's
 * targets. A close enough match snaps and locks the piece and fills the target. Once every target
 * is filled, a compliment plays and the next puzzle loads, and the table closes after the last
 * puzzle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml.Linq;

using mivaVel.Controls;
using mivaVel.Content;
using mivaVel.Table;
using mivaVel.Table.Utilities;
using mivaVel.Testing;
using mivaVel.Overlay;

namespace Puzzle
{
  public class PuzzleManager : TableApplicationManager
  {
    /// <summary>
    /// Compared against the squared distance, so a piece snaps when within 20 units of a target's
    /// point.
    /// </summary>
    private const int DISTANCE_THRESHOLD = 400;
    /// <summary>
    /// Reused for every puzzle: it holds the outline polygon and the pieces, and its size is pinned
    /// to 1024x768.
    /// </summary>
    private Canvas m_BgShape = null;
    private List<PuzzleModel> m_Puzzles = null;
    /// <summary>
    /// Index into m_Puzzles; when it equals the count, the game ends.
    /// </summary>
    private int m_CurrentPuzzle = 0;
    /// <summary>
    /// Stays null until config.xml is delivered as an XDocument; any code that reads it checks for
    /// null.
    /// </summary>
    private ConfigXmlLoader loader;

    public PuzzleManager()
        : base()
    {
      m_Puzzles = new List<PuzzleModel>();
      m_CurrentPuzzle = 0;
      m_BgShape = new Canvas();
      m_BgShape.MinWidth = 1024;
      m_BgShape.MinHeight = 768;
      m_BgShape.MaxWidth = 1024;
      m_BgShape.MaxHeight = 768;

      Loaded += new RoutedEventHandler(PuzzleManager_Loaded);
    }

    private void PuzzleManager_Loaded(object sender, RoutedEventArgs e)
    {
      ContentManager cm = new ContentManager();
      // The handler is attached only around the config.xml load, so config.xml is never parsed as
      // a puzzle. Code further down relies on Loaded having fired before LoadXml returns.
      cm.Loaded += new ContentEventHandler(ConfigXML_Loaded);
      cm.LoadXml("config.xml");
      cm.Loaded -= new ContentEventHandler(ConfigXML_Loaded);

      cm.Loaded += new ContentEventHandler(Content_Loaded);

      string dir = cm.GetContentFolderForApp();
      // Puzzle order follows whatever order Directory.GetFiles returns; it is not sorted here.
      List<string> foundConfigFiles = new List<string>(Directory.GetFiles(dir, "*.config"));
      foreach (string file in foundConfigFiles)
      {
        string filename = System.IO.Path.GetFileName(file);
        cm.LoadXml(filename);
      }

      // Instructions play only if config.xml loaded as XML; otherwise loader is still null at this
      // point.
      if (loader != null && (!string.IsNullOrEmpty(loader.InstructionsText) || loader.InstructionsAudioMode != AudioMode.None))
      {
        TableManager.PlayInstruction(loader.InstructionsText, loader.InstructionsAudioMode, loader.InstructionsAudioContent);
      }

      LoadPuzzle();
    }

    private void ConfigXML_Loaded(object sender, ContentEventArgs e)
    {
      XDocument xdoc = e.Content as XDocument;

      if (xdoc == null)
      {
        return;
      }
      loader = new ConfigXmlLoader(xdoc);
    }


    private void Content_Loaded(object sender, ContentEventArgs e)
    {
      XDocument xdoc = e.Content as XDocument;
      if (xdoc == null)
      {
        return;
      }

      XElement xroot = xdoc.Element("tangrams");
      if (xroot != null)
      {
        // Files without a "tangrams" root are skipped, so the puzzle count can be lower than the
        // number of .config files.
        m_Puzzles.Add(new PuzzleModel(e.ContentFileName, xroot));
      }
    }

    private void LoadPuzzle()
    {
      Milestone milestone = new Milestone("LoadPuzzle");
      // The progress milestone is reported even on the call that ends the game.
      milestone.Attach(new MilestoneProperty("Puzzle-Loading", m_CurrentPuzzle));
      milestone.Attach(new MilestoneProperty("Puzzle-TotalPuzzles", m_Puzzles.Count));
      TableManager.TestManager.ProcessMilestone(milestone);

      // With no puzzles loaded at all, the first call closes the table at once.
      if (m_CurrentPuzzle >= m_Puzzles.Count)
      {
        milestone = new Milestone("End");
        milestone.Attach(new MilestoneProperty("Puzzle-GameEnded", true));
        TableManager.TestManager.ProcessMilestone(milestone);

        TableManager.Close();
        return;
      }

      // Drops the previous puzzle's canvas before m_BgShape is re-added.
      Children.Clear();

      ContentManager cm = new ContentManager();
      cm.Loaded += new ContentEventHandler(Background_Loaded);
      // The puzzle's own background, else the one config.xml names.
      string background = m_Puzzles[m_CurrentPuzzle].Background;
      cm.LoadImage(string.IsNullOrEmpty(background) && loader != null ? loader.Background : background);

      // LoadBgShape runs before the pieces are added, because it clears m_BgShape's children.
      LoadBgShape(m_Puzzles[m_CurrentPuzzle].ConfigFile);
      ScaleTransform st = new ScaleTransform(HorizontalRecovery, VerticalRecovery, ScaleTransform.CenterX, ScaleTransform.CenterY);
      m_BgShape.RenderTransform = st;
      Children.Add(m_BgShape);

      foreach (TangramModel tangramModel in m_Puzzles[m_CurrentPuzzle].TangramModels)
      {
        Tangram tangram = new Tangram(tangramModel);
        tangram.RestPositionReached += new EventHandler(Tangram_RestPositionReached);
        m_BgShape.Children.Add(tangram);
      }

      Display.SetBackgroundSize(1024, 768, true);
    }

    private void LoadNextPuzzle()
    {
      m_CurrentPuzzle++;

      LoadPuzzle();
    }

    private void LoadBgShape(string configFilename)
    {
      Polygon shape = new Polygon();
      shape.StrokeThickness = 5;
      shape.Stroke = Brushes.Black;

      PointCollection points = new PointCollection();
      // Matching ignores case, so "Fox.config" picks the same outline as "fox.config".
      switch (configFilename.ToLower())
      {
        case "fox.config":
          points.Add(new Point(216, 135));
          points.Add(new Point(362, 202));
          points.Add(new Point(397, 313));
          points.Add(new Point(408, 313));
          points.Add(new Point(568, 468));
          points.Add(new Point(671, 468));
          points.Add(new Point(671, 310));
          points.Add(new Point(752, 388));
          points.Add(new Point(830, 310));
          points.Add(new Point(830, 468));
          points.Add(new Point(752, 546));
          points.Add(new Point(671, 468));
          points.Add(new Point(671, 688));
          points.Add(new Point(442, 470));
          points.Add(new Point(250, 470));
          points.Add(new Point(292, 425));
          points.Add(new Point(180, 313));
          points.Add(new Point(384, 313));
          points.Add(new Point(255, 245));
          break;
        case "laying.config":
          points.Add(new Point(275, 108));
          points.Add(new Point(380, 108));
          points.Add(new Point(380, 216));
          points.Add(new Point(445, 216));
          points.Add(new Point(655, 422));
          points.Add(new Point(656, 478));
          points.Add(new Point(762, 580));
          points.Add(new Point(866, 580));
          points.Add(new Point(762, 690));
          points.Add(new Point(653, 586));
          points.Add(new Point(653, 645));
          points.Add(new Point(331, 326));
          points.Add(new Point(331, 216));
          points.Add(new Point(275, 216));
          break;
        case "running.config":
          points.Add(new Point(470, 94));
          points.Add(new Point(632, 94));
          points.Add(new Point(615, 110));
          points.Add(new Point(615, 233));
          points.Add(new Point(555, 233));
          points.Add(new Point(717, 393));
          points.Add(new Point(617, 393));
          points.Add(new Point(563, 448));
          points.Add(new Point(635, 524));
          points.Add(new Point(560, 602));
          points.Add(new Point(630, 675));
          points.Add(new Point(512, 675));
          points.Add(new Point(512, 558));
          points.Add(new Point(480, 528));
          points.Add(new Point(393, 615));
          points.Add(new Point(275, 495));
          points.Add(new Point(275, 383));
          points.Add(new Point(392, 497));
          points.Add(new Point(392, 387));
          points.Add(new Point(545, 233));
          points.Add(new Point(495, 233));
          points.Add(new Point(472, 253));
          break;
        default:
          // For unknown names no outline is drawn; only leftover Tangram children are removed, and
          // other children stay.
          foreach (Tangram old in m_BgShape.Children.OfType<Tangram>().ToList()) { m_BgShape.Children.Remove(old); }
          return;
      }
      shape.Points = points;

      m_BgShape.Children.Clear();
      m_BgShape.Children.Add(shape);
    }

    private void Tangram_RestPositionReached(object sender, EventArgs e)
    {
      var tangram = sender as Tangram;
      if (tangram == null)
      {
        return;
      }

      // The model keeps the resting pose so that CheckPosition and the milestones read one
      // consistent value.
      tangram.Model.CurrentX = tangram.TranslateTransform.X;
      tangram.Model.CurrentY = tangram.TranslateTransform.Y;
      tangram.Model.CurrentAngle = tangram.RotateTransform.Angle;

      // Each target is tried in turn; once a piece locks, CheckPosition returns early for the
      // remaining targets.
      foreach (TargetModel targetModel in m_Puzzles[m_CurrentPuzzle].TargetModels)
      {
        CheckPosition(tangram, targetModel);
      }
    }

    private void CheckPosition(Tangram tangram, TargetModel target)
    {
      if (tangram.Model.Locked || target.Filled)
      {
        return;
      }

      if (tangram.Model.TangramType != target.TangramType)
      {
        return;
      }

      // Example: a piece at (110,105) and a target at (100,100) give 100+25=125, which is under
      // 400, so the angle is checked next.
      double xdist = tangram.Model.CurrentX - target.X;
      double xdist2 = xdist * xdist;
      double ydist = tangram.Model.CurrentY - target.Y;
      double ydist2 = ydist * ydist;
      double distance = xdist2 + ydist2;
      if (distance < DISTANCE_THRESHOLD)
      {
        // The two differences are each brought into range by adding 360, and CheckAngle uses the
        // smaller one. Example: current 5 and target 355 give angle1 10 and angle2 350, so the
        // shortest turn is 10.
        double angle1 = tangram.Model.CurrentAngle - target.Angle;
        if (angle1 < 0)
        {
          angle1 += 360;
        }
        double angle2 = target.Angle - tangram.Model.CurrentAngle;
        if (angle2 < 0)
        {
          angle2 += 360;
        }
        if (CheckAngle(angle1, angle2, target.TangramType))
        {
          // Snaps the view to the exact target before copying the pose back into the model and
          // locking the piece.
          tangram.TranslateTransform.X = target.X;
          tangram.TranslateTransform.Y = target.Y;
          tangram.RotateTransform.Angle = target.Angle;

          tangram.Model.CurrentX = tangram.TranslateTransform.X;
          tangram.Model.CurrentY = tangram.TranslateTransform.Y;
          tangram.Model.CurrentAngle = tangram.RotateTransform.Angle;
          tangram.Model.Locked = true;
          tangram.Update();

          target.Filled = true;

          OnCorrectPlacement(tangram, target);

          // Runs only after a new fill, so the puzzle can complete only on a placement.
          CheckComplete();
        }
      }
    }

    private bool CheckAngle(double angle1, double angle2, TangramType type)
    {
      // Triangles must be within 15 degrees. The other shapes also accept the extra bands that
      // their symmetry allows. Example: a parallelogram off by 180 passes.
      double angle = Math.Min(angle1, angle2);
      switch (type)
      {
        case TangramType.LargeTriangle:
        case TangramType.SmallTriangle:
        case TangramType.MediumTriangle:
          if (angle < 15)
          {
            return true;
          }
          break;
        //parallelogram is rotationally symmetric every after 180 degrees.
        case TangramType.Parallelogram:
          if (angle < 15 || ((angle > 170) && (angle < 190)))
          {
            return true;
          }
          break;
        //if square
        //it is rotationally symmetric every after 90 degrees.
        case TangramType.Square:
          if (angle < 15 || ((angle > 80) && (angle < 100)) || ((angle > 170) && (angle < 190)) || (angle > 260 && angle < 280))
          {
            return true;
          }
          break;
      }
      return false;
    }

    private void CheckComplete()
    {
      // Returns at the first unfilled target, so OnComplete fires only when all targets are
      // filled.
      foreach (TargetModel target in m_Puzzles[m_CurrentPuzzle].TargetModels)
      {
        if (!target.Filled)
        {
          return;
        }
      }

      OnComplete();
    }

    private void OnCorrectPlacement(Tangram tangram, TargetModel target)
    {
      Milestone milestone = new Milestone("OnCorrectPlacement");
      milestone.Attach(new MilestoneProperty("Tangram-StartX", tangram.Model.StartX, 1.0));
      milestone.Attach(new MilestoneProperty("Tangram-StartY", tangram.Model.StartY, 1.0));
      milestone.Attach(new MilestoneProperty("Tangram-StartAngle", tangram.Model.StartAngle, 1.0));
      milestone.Attach(new MilestoneProperty("Tangram-CurrentX", tangram.Model.CurrentX, 1.0));
      milestone.Attach(new MilestoneProperty("Tangram-CurrentY", tangram.Model.CurrentY, 1.0));
      milestone.Attach(new MilestoneProperty("Tangram-CurrentAngle", tangram.Model.CurrentAngle, 1.0));
      milestone.Attach(new MilestoneProperty("Tangram-Type", tangram.Model.TangramType));
      milestone.Attach(new MilestoneProperty("Tangram-Locked", tangram.Model.Locked));
      milestone.Attach(new MilestoneProperty("Target-X", target.X, 1.0));
      milestone.Attach(new MilestoneProperty("Target-Y", target.Y, 1.0));
      milestone.Attach(new MilestoneProperty("Target-Angle", target.Angle, 1.0));
      milestone.Attach(new MilestoneProperty("Target-Type", target.TangramType));
      milestone.Attach(new MilestoneProperty("Target-Filled", target.Filled));
      TableManager.TestManager.ProcessMilestone(milestone);
    }

    private void OnComplete()
    {
      Milestone milestone = new Milestone("OnComplete");
      milestone.Attach(new MilestoneProperty("Puzzle-CurrentPuzzle", m_CurrentPuzzle));
      milestone.Attach(new MilestoneProperty("Puzzle-PuzzlesCount", m_Puzzles.Count));
      TableManager.TestManager.ProcessMilestone(milestone);

      // LoadNextPuzzle is passed as the callback, so the index advances through that callback and
      // not directly here.
      TableManager.PlayCompliment(LoadNextPuzzle);
    }
  }
}
