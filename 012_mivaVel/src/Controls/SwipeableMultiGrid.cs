using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace mivaVel.Controls
{
  /// <summary>
  /// A swipable component will contain a grid and always swipes left to right (or vice-versa).
  /// </summary>
  public class SwipeableMultiGrid : SwipeableBorder
  {
    /// <summary>
    /// The grid that will hold the children to display for swiping animations.
    /// </summary>
    private Grid m_grid = new Grid();

    /// <summary>
    /// Constructor.
    /// </summary>
    public SwipeableMultiGrid()
    {
      // The grid is the only child, and the three swipe panels are placed inside it.
      this.Child = m_grid;
      this.m_grid.Background = Brushes.Transparent;

      this.SetupGridLayout();
    }

    /// <summary>
    /// Gets the grid component responsible for swiping animation.
    /// </summary>
    public Grid MainGrid
    {
      get
      {
        return m_grid;
      }
    }

    /// <summary>
    /// Sets up the grid and columns using the default grid structure found in swipable content.
    /// </summary>
    private void SetupGridLayout()
    {
      // The size handler is added again in ResizeGrid, so after each resize it runs once more per
      // SizeChanged event.
      this.m_grid.SizeChanged += new SizeChangedEventHandler(this.OnGridSizeChanged);

      this.m_grid.ColumnDefinitions.Clear();
      this.m_grid.RowDefinitions.Clear();

      //setup three columns of the same size
      //total grid width will be 3 * size of column
      //this allows the transition to go left and right
      for (int i = 0; i < 3; i++)
      {
        ColumnDefinition col = new ColumnDefinition();
        this.m_grid.ColumnDefinitions.Add(col);
      }

      //setup single row
      RowDefinition row = new RowDefinition();
      this.m_grid.RowDefinitions.Add(row);
    }

    /// <summary>
    /// Resizes the grid.  Will reset swipe width and column widths.
    /// </summary>
    /// <param name="width">The new width of the grid.</param>
    /// <param name="height">The new height of the grid.</param>
    public void ResizeGrid(double width, double height)
    {
      //do nothing If width is NaN...
      if (double.IsNaN(width))
      {
        // NaN values, such as an unset Width, leave the layout as it is.
        return;
      }

      //do nothing if height NaN...
      if (double.IsNaN(height))
      {
        return;
      }

      //reset width event handler
      this.m_grid.SizeChanged += new SizeChangedEventHandler(this.OnGridSizeChanged);

      //set the swipewidth and initial offset
      this.SwipeWidth = width;
      // Example: with width 400, the offset is -400, so the middle of the three columns, which
      // starts at x = 400, is the one in view.
      this.SwipeOffset = -width;

      //resize each of the columns
      for (int i = 0; i < this.m_grid.ColumnDefinitions.Count; i++)
      {
        ColumnDefinition col = this.m_grid.ColumnDefinitions[i];
        col.Width = new GridLength(width, GridUnitType.Pixel);
      }

      //resize each of the rows
      for (int i = 0; i < this.m_grid.RowDefinitions.Count; i++)
      {
        RowDefinition row = this.m_grid.RowDefinitions[i];
        row.Height = new GridLength(height, GridUnitType.Pixel);
      }

      //set translate X to offset value
      this.TranslateTransform.X = this.SwipeOffset;
    }

    /// <summary>
    /// Handles grid size changed events.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // The border's size follows the grid, so the border's outer width covers all three columns.
      this.m_grid.Width = e.NewSize.Width;
      this.m_grid.Height = e.NewSize.Height;

      this.Width = this.m_grid.Width;
      this.Height = this.m_grid.Height;
    }

    /// <summary>
    /// Sets the elements within the grid accoring to their proper column.
    /// </summary>
    /// <param name="before">The element that will sit before 'current'</param>
    /// <param name="current">The element that will sit between 'before' and 'next'</param>
    /// <param name="next">The element that will come after 'current'</param>
    public void SetGridElements(FrameworkElement before, FrameworkElement current, FrameworkElement next)
    {
      // The existing children are cleared first, so each of the three elements must not already
      // have another parent.
      this.m_grid.Children.Clear();

      //add b (before) at column 0
      Grid.SetColumn(before, 0);
      Grid.SetRow(before, 0);
      this.m_grid.Children.Add(before);

      //add c (current) at column 1
      Grid.SetColumn(current, 1);
      Grid.SetRow(current, 0);
      this.m_grid.Children.Add(current);

      //add n (next) at column 2
      Grid.SetColumn(next, 2);
      // The "next" element is placed at row 2, but only one row is defined, so WPF puts it in the
      // last row, row 0.
      Grid.SetRow(next, 2);
      this.m_grid.Children.Add(next);
    }

    /// <summary>
    /// Iterates over the child elements within the main grid and calls the provided child handler.
    /// </summary>
    /// <param name="childHandler">The child handler to pass each child element to.</param>
    public void IterateOverChildren(Action<UIElement> childHandler)
    {
      foreach (UIElement element in this.m_grid.Children)
      {
        childHandler(element);
      }
    }
  }
}
