/*
 * The main table window. The constructor hooks the engine's close decision and publishes the
 * instance through the static current field. LoadParams asks a ContentManager for default.xml, and
 * loadParams_Loaded does the construction: it takes the loaded Params or the embedded defaults,
 * lays out one stack-panel slot per player along the screen edges, fills those slots with
 * PlayerPanels in a per-layout order, creates the board and activity chooser, and hands all of it
 * to the GameEngine. The Build*Panels methods fill three arrays that loadParams_Loaded reads:
 * slot-indexed stack panels, slot-indexed widths, and a build order mapping slot to player number.
 * Navigation forwards only "next" to the engine.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using mivaVel.Content;
using mivaVel.Preview;
using mivaVel.Table;
using mivaVel.Controls;
using mivaVel.Extensions;
using mivaVel.Input;

using NarrowItDown.Controls;
using System.Xml.Serialization;
using NarrowItDown.Resources;


namespace NarrowItDown
{
    /// <summary>
    /// TableControl class.
    /// The main application window.
    /// </summary>
    public partial class TableControl : UserControl, INavigable
    {
        #region fields

        /// <summary>
        /// Screen scaling factors held in statics; both start at 1 and are set by
        /// SetScaleTransform.
        /// </summary>
        public static double SCALEX = 1d;
        public static double SCALEY = 1d;

        /// <summary>
        /// Holds the most recently constructed TableControl, assigned in the constructor.
        /// </summary>
        public static TableControl current;

        /// <summary>
        /// Indexed by player number, unlike the slot-indexed arrays below.
        /// </summary>
        private PlayerPanel[] mPlayerPanel;
        /// <summary>
        /// Maps slot index to player number; for eight players it is {1,0,3,2,5,4,7,6}, so each
        /// shared edge receives the higher-numbered player first.
        /// </summary>
        private int[] mBuildOrder;
        /// <summary>
        /// Indexed by slot; two slots hold the same StackPanel when two players share an edge.
        /// </summary>
        private StackPanel[] mStackPanel;
        /// <summary>
        /// Width for each slot, parallel to mStackPanel.
        /// </summary>
        private PlayerPanel.WidthType[] mPanelWidth;
        private MainBoard mBoard;
        private ActivityChooserBase mActivityChooser;
        private Canvas mBackground;
        private Grid mTableLayoutRoot = new Grid();
        private EdgeDockPanel mEdgePanel = new EdgeDockPanel();
        /// <summary>
        /// Created with the control, so the close handler can consult it even before parameters
        /// load.
        /// </summary>
        private GameEngine theEngine = new GameEngine();

        #endregion

        #region constructors

        /// <summary>
        /// The constructor of the class.
        /// Initiates buliding whole table UI and 
        /// load necessary resources/parameters.
        /// </summary>
        public TableControl()
        {
            InitializeComponent();
            // Subscribed before any UI exists; the engine decides whether closing is allowed.
            TableManager.CloseRequested += OnCloseRequested;
            current = this;
        }

        #endregion

        #region properties

        /// <summary>
        /// The panel holding the players' areas along the edges.
        /// </summary>
        public EdgeDockPanel EdgePanel
        {
            get { return mEdgePanel; }
        }

        #endregion


        #region methods

        /// <summary>
        /// Tell engine whether this app can close or not.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        /// <returns>If can close or not.</returns>
        private bool OnCloseRequested(object sender, EventArgs e)
        {
            // The engine's answer is passed straight back, and false keeps the application open.
            return theEngine.CloseRequested();

        }

        /// <summary>
        /// Load parameters and localized strings.
        /// </summary>
        public void LoadParams()
        {
            ContentManager manager = new ContentManager();
            manager.Loaded += new ContentEventHandler(loadParams_Loaded);
            // The Loaded handler builds the UI; this method constructs nothing else beyond the
            // localized strings.
            manager.Deserialize(typeof(Params), "default.xml");
            TableManager.BuildLocalizedStrings();
        }

        /// <summary>
        /// Callback function after loading parameters.
        /// If unable to load from file, 
        /// load from hard-coded default resource.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        private void loadParams_Loaded(object sender, ContentEventArgs e)
        {
            // Replaces the control's content with the code-built grid, which becomes the root for
            // everything below.
            this.Content = mTableLayoutRoot;
            Params.sParams = e.Content as Params;
            // A failed or mistyped load yields null and falls back to the embedded defaults, so
            // Params.sParams is set from here on.
            if (Params.sParams == null)
            {
                LoadParamsFromResources();
            }

            Params.sParams.Write();             // for debugging
            mPlayerPanel = new PlayerPanel[Params.sParams.MaxNumPlayers]; // limits num of players to 8

            // The table is laid out at a fixed 1024 by 768.
            this.Width = 1024;
            this.Height = 768;             
            this.InitializeComponent();
               
            mBackground = new Canvas();
            // Added first, so it is drawn beneath the edge panel and anything added to the grid
            // later.
            mTableLayoutRoot.Children.Add(mBackground);

            // Must run before the loop because it creates mStackPanel, mPanelWidth and
            // mBuildOrder; MaxNumPlayers must lie between 2 and 8 for them to be built.
            BuildStackPanels();

            for (int ii = 0; ii < Params.sParams.MaxNumPlayers; ii++)
            {
                // jj is the player number for slot ii; with eight players slot 0 gets player 1 and
                // slot 1 gets player 0, both in the top stack, so player 1's area is added to it
                // first.
                int jj = mBuildOrder[ii];
                // The width comes from the slot, and the panel's identity from the player number.
                mPlayerPanel[jj] = new PlayerPanel(mPanelWidth[ii], jj);
                mStackPanel[ii].Children.Add(mPlayerPanel[jj].PlayersArea);
            }

            mTableLayoutRoot.Children.Add(mEdgePanel);

            // Build Gameboard
            mBoard = new MainBoard(mTableLayoutRoot.Children);
            mActivityChooser = new CircleActivityChooser(true);

            // Connect all the controls to the engine and start the engine
            theEngine.SetMainControl(this);
            // Receives the panels indexed by player and the stack panels indexed by slot.
            theEngine.ConnectAll(mPlayerPanel, mBackground, mBoard, mActivityChooser, mStackPanel);
            // Runs last, after every control has been connected to the engine.
            theEngine.LoadConfig();
        }

        /// <summary>
        /// Load parameters from resources.
        /// </summary>
        private void LoadParamsFromResources()
        {
            // Parameters.DefaultXml supplies the bytes; the stream is disposed once
            // deserialization finishes.
            using( Stream stream = new MemoryStream(Parameters.DefaultXml) )
            {
                XmlSerializer ser = new XmlSerializer(typeof(Params));
                // XmlSerializer throws on malformed XML, and this method does not catch it.
                Params.sParams = (Params) ser.Deserialize(stream);
            }
        }

        /// <summary>
        /// Do switching of activity.
        /// </summary>
       public void SwitchActivity()
       {
           // Reached both directly and through NextQuestion.
           theEngine.SwitchActivity();
       }

       /// <summary>
       /// Set static values of scaling factor for screen width and screen height.
       /// </summary>
       /// <param name="scaleX">Screen width scaling factor.</param>
       /// <param name="scaleY">Screen height scaling factor.</param>
       public static void SetScaleTransform(double scaleX, double scaleY)
       {
           // Stored in statics so code can read the factors without a TableControl reference.
           SCALEX = scaleX;
           SCALEY = scaleY;
       }

       #region  UI building methods

       /// <summary>
       /// Branching - build UI according to the number of players.
       /// </summary>
       private void BuildStackPanels()
       {
           // Each case fills all three layout arrays; for counts outside 2 to 8 the default branch
           // leaves them as they were.
           switch (Params.sParams.MaxNumPlayers)
           {
               case 2:
                   Build2Panels();
                   break;
               case 3:
                   Build3Panels();
                   break;
               case 4:
                   Build4Panels();
                   break;
               case 5:
                   Build5Panels();
                   break;
               case 6:
                   Build6Panels();
                   break;
               case 7:
                   Build7Panels();
                   break;
               case 8:
                   Build8Panels();
                   break;
               default:
                   break;
           }  

       }


       /// <summary>
       /// Build UI if there are 8 players.
       /// </summary>
       private void Build8Panels()
       {
           // Four edges, each a horizontal stack shared by two players: slot pairs (0,1) top,
           // (2,3) right, (4,5) bottom and (6,7) left. The second slot of each pair uses a
           // WithSpacer width.
           mStackPanel = new StackPanel[8];
           mPanelWidth = new PlayerPanel.WidthType[8];

           mStackPanel[0] = new StackPanel();
           mStackPanel[0].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[0], EdgeDock.TopEdge);
           mEdgePanel.Children.Add(mStackPanel[0]);
           mPanelWidth[0] = PlayerPanel.WidthType.Medium;

           // Slot 1 reuses slot 0's stack, so both players sit side by side on the top edge.
           mStackPanel[1] = mStackPanel[0];
           mPanelWidth[1] = PlayerPanel.WidthType.MediumWithSpacer;

           mStackPanel[2] = new StackPanel();
           mStackPanel[2].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[2], EdgeDock.RightEdge);
           mEdgePanel.Children.Add(mStackPanel[2]);
           mPanelWidth[2] = PlayerPanel.WidthType.Narrow;

           mStackPanel[3] = mStackPanel[2];
           mPanelWidth[3] = PlayerPanel.WidthType.NarrowWithSpacer;

           mStackPanel[4] = new StackPanel();
           mStackPanel[4].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[4], EdgeDock.BottomEdge);
           mEdgePanel.Children.Add(mStackPanel[4]);
           mPanelWidth[4] = PlayerPanel.WidthType.Medium;

           mStackPanel[5] = mStackPanel[4];
           mPanelWidth[5] = PlayerPanel.WidthType.MediumWithSpacer;

           mStackPanel[6] = new StackPanel();
           mStackPanel[6].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[6], EdgeDock.LeftEdge);
           mEdgePanel.Children.Add(mStackPanel[6]);
           mPanelWidth[6] = PlayerPanel.WidthType.Narrow;

           mStackPanel[7] = mStackPanel[6];
           mPanelWidth[7] = PlayerPanel.WidthType.NarrowWithSpacer;

           // Swaps each pair, so in every shared stack the odd-numbered player is added before the
           // even one.
           mBuildOrder = new int[] { 1, 0, 3, 2, 5, 4, 7, 6 };
       }

       /// <summary>
       /// Build UI if there are 7 players.
       /// </summary>
       private void Build7Panels()
       {
           // Same as the eight-player layout, except that the left edge holds one Full-width
           // player in a stack left at the default vertical orientation.
           mStackPanel = new StackPanel[7];
           mPanelWidth = new PlayerPanel.WidthType[7];

           mStackPanel[0] = new StackPanel();
           mStackPanel[0].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[0], EdgeDock.TopEdge);
           mEdgePanel.Children.Add(mStackPanel[0]);
           mPanelWidth[0] = PlayerPanel.WidthType.Medium;

           mStackPanel[1] = mStackPanel[0];
           mPanelWidth[1] = PlayerPanel.WidthType.MediumWithSpacer;

           mStackPanel[2] = new StackPanel();
           mStackPanel[2].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[2], EdgeDock.RightEdge);
           mEdgePanel.Children.Add(mStackPanel[2]);
           mPanelWidth[2] = PlayerPanel.WidthType.Narrow;

           mStackPanel[3] = mStackPanel[2];
           mPanelWidth[3] = PlayerPanel.WidthType.NarrowWithSpacer;

           mStackPanel[4] = new StackPanel();
           mStackPanel[4].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[4], EdgeDock.BottomEdge);
           mEdgePanel.Children.Add(mStackPanel[4]);
           mPanelWidth[4] = PlayerPanel.WidthType.Medium;

           mStackPanel[5] = mStackPanel[4];
           mPanelWidth[5] = PlayerPanel.WidthType.MediumWithSpacer;

           mStackPanel[6] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[6], EdgeDock.LeftEdge);
           mEdgePanel.Children.Add(mStackPanel[6]);
           mPanelWidth[6] = PlayerPanel.WidthType.Full;

           // Player 6 alone keeps its own slot, on the left edge.
           mBuildOrder = new int[] { 1, 0, 3, 2, 5, 4, 6 };
           return;
       }

       /// <summary>
       /// Build UI if there are 6 players.
       /// </summary>
       private void Build6Panels()
       {
           // Top and bottom are each shared by two players, while right and left each hold one
           // Full-width player.
           mStackPanel = new StackPanel[6];
           mPanelWidth = new PlayerPanel.WidthType[6];

           mStackPanel[0] = new StackPanel();
           mStackPanel[0].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[0], EdgeDock.TopEdge);
           mEdgePanel.Children.Add(mStackPanel[0]);
           mPanelWidth[0] = PlayerPanel.WidthType.Medium;

           mStackPanel[1] = mStackPanel[0];
           mPanelWidth[1] = PlayerPanel.WidthType.MediumWithSpacer;

           mStackPanel[2] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[2], EdgeDock.RightEdge);
           mEdgePanel.Children.Add(mStackPanel[2]);
           mPanelWidth[2] = PlayerPanel.WidthType.Full;

           mStackPanel[3] = new StackPanel();
           mStackPanel[3].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[3], EdgeDock.BottomEdge);
           mEdgePanel.Children.Add(mStackPanel[3]);
           mPanelWidth[3] = PlayerPanel.WidthType.Medium;

           mStackPanel[4] = mStackPanel[3];
           mPanelWidth[4] = PlayerPanel.WidthType.MediumWithSpacer;

           mStackPanel[5] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[5], EdgeDock.LeftEdge);
           mEdgePanel.Children.Add(mStackPanel[5]);
           mPanelWidth[5] = PlayerPanel.WidthType.Full;

           // Slot to player: top gets 1 then 0, right gets 2, bottom gets 4 then 3, and left gets
           // 5.
           mBuildOrder = new int[] { 1, 0, 2, 4, 3, 5 };
       }

       /// <summary>
       /// Build UI if there are 5 players.
       /// </summary>
       private void  Build5Panels()
       {
           // Only the top edge is shared; right, bottom and left each carry one Full-width player.
           mStackPanel = new StackPanel[5];
           mPanelWidth = new PlayerPanel.WidthType[5];

           mStackPanel[0] = new StackPanel();
           mStackPanel[0].Orientation = Orientation.Horizontal;
           EdgeDockPanel.SetEdgeDock(mStackPanel[0], EdgeDock.TopEdge);
           mEdgePanel.Children.Add(mStackPanel[0]);
           mPanelWidth[0] = PlayerPanel.WidthType.Medium;

           mStackPanel[1] = mStackPanel[0];
           mPanelWidth[1] = PlayerPanel.WidthType.MediumWithSpacer;

           mStackPanel[2] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[2], EdgeDock.RightEdge);
           mEdgePanel.Children.Add(mStackPanel[2]);
           mPanelWidth[2] = PlayerPanel.WidthType.Full;

           mStackPanel[3] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[3], EdgeDock.BottomEdge);
           mEdgePanel.Children.Add(mStackPanel[3]);
           mPanelWidth[3] = PlayerPanel.WidthType.Full;

           mStackPanel[4] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[4], EdgeDock.LeftEdge);
           mEdgePanel.Children.Add(mStackPanel[4]);
           mPanelWidth[4] = PlayerPanel.WidthType.Full;

           mBuildOrder = new int[] { 1, 0, 2, 3, 4 };
       }

       /// <summary>
       /// Build UI if there are 4 players.
       /// </summary>
       private void Build4Panels()
       {
           // One Full-width player per edge.
           mStackPanel = new StackPanel[4];
           mPanelWidth = new PlayerPanel.WidthType[4];

           mStackPanel[0] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[0], EdgeDock.TopEdge);
           mEdgePanel.Children.Add(mStackPanel[0]);
           mPanelWidth[0] = PlayerPanel.WidthType.Full;

           mStackPanel[1] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[1], EdgeDock.RightEdge);
           mEdgePanel.Children.Add(mStackPanel[1]);
           mPanelWidth[1] = PlayerPanel.WidthType.Full;

           mStackPanel[2] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[2], EdgeDock.BottomEdge);
           mEdgePanel.Children.Add(mStackPanel[2]);
           mPanelWidth[2] = PlayerPanel.WidthType.Full;

           mStackPanel[3] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[3], EdgeDock.LeftEdge);
           mEdgePanel.Children.Add(mStackPanel[3]);
           mPanelWidth[3] = PlayerPanel.WidthType.Full;

           // Identity order, so slot and player numbers match.
           mBuildOrder = new int[] { 0, 1, 2, 3 };
       }

       /// <summary>
       /// Build UI if there are 3 players.
       /// </summary>
       private void Build3Panels()
       {
           // Top, right and bottom edges are used, and the left edge stays empty.
           mStackPanel = new StackPanel[3];
           mPanelWidth = new PlayerPanel.WidthType[3];

           mStackPanel[0] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[0], EdgeDock.TopEdge);
           mEdgePanel.Children.Add(mStackPanel[0]);
           mPanelWidth[0] = PlayerPanel.WidthType.Full;

           mStackPanel[1] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[1], EdgeDock.RightEdge);
           mEdgePanel.Children.Add(mStackPanel[1]);
           mPanelWidth[1] = PlayerPanel.WidthType.Full;

           mStackPanel[2] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[2], EdgeDock.BottomEdge);
           mEdgePanel.Children.Add(mStackPanel[2]);
           mPanelWidth[2] = PlayerPanel.WidthType.Full;

           mBuildOrder = new int[] { 0, 1, 2 };
       }

       /// <summary>
       /// Build UI if there are 2 players.
       /// </summary>
       private void Build2Panels()
       {
           // The two players face each other on the top and bottom edges.
           mStackPanel = new StackPanel[2];
           mPanelWidth = new PlayerPanel.WidthType[2];

           mStackPanel[0] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[0], EdgeDock.TopEdge);
           mEdgePanel.Children.Add(mStackPanel[0]);
           mPanelWidth[0] = PlayerPanel.WidthType.Full;

           mStackPanel[1] = new StackPanel();
           EdgeDockPanel.SetEdgeDock(mStackPanel[1], EdgeDock.BottomEdge);
           mEdgePanel.Children.Add(mStackPanel[1]);
           mPanelWidth[1] = PlayerPanel.WidthType.Full;

           mBuildOrder = new int[] { 0, 1 };
       }
        #endregion

       #region INavigable Members

       /// <summary>
       /// INavigable inherited properties.
       /// </summary>
       public bool IsNextQuestionSupported
       {
           // "Next" is supported and switches activity; "previous" is not, so PrevQuestion does
           // nothing.
           get { return true; }
       }

       /// <summary>
       /// INavigable inherited properties.
       /// </summary>
       public bool IsPrevQuestionSupported
       {
           get { return false; }
       }

       /// <summary>
       /// INavigable inherited method.
       /// </summary>
       public void NextQuestion()
       {
           SwitchActivity();
       }

       /// <summary>
       /// INavigable inherited method.
       /// </summary>
       public void PrevQuestion()
       {
       }

       #endregion

       #endregion

        #region event handlers

        /// <summary>
        /// Callback function when application is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TableApplicationControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion
    }
}
