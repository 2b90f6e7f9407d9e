/*
 * Handles a map control on which the user picks a rectangular latitude/longitude region,
 * optionally picks one fixed latitude or longitude line, and plots position points. Mouse handlers
 * and four corner text boxes drive the same rectangle polyline. They share the drawState field (0
 * idle, 1 first corner placed, 2 or 3 waiting for a fixed-line click, 4 finished) and the
 * boundingBoxStart/End pixel points. Pixels and degrees are converted by xToLon/lonToX, which
 * differ between Atlantic and Pacific modes, and by the Mercator pair yToLat/latToY. Mouse
 * handlers write the text boxes, and their TextChanged handlers revalidate and redraw, so state 1
 * suppresses those redraws during a drag. The remaining handlers enable filter inputs and color
 * them red or white by whether they parse.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace SOLLATRA.SeaTrack
{
    public partial class WorldMap : UserControl
    {
        /// <summary>
        /// Corner where the current rectangle began, in pixels relative to the element under the
        /// pointer when it was sampled. The opposite corner, boundingBoxEnd, follows the pointer
        /// while drawState is 1.
        /// </summary>
        public Point boundingBoxStart;
        public Point boundingBoxEnd;
        /// <summary>
        /// Selection state read and written by the mouse, checkbox and redraw methods; the meaning
        /// of each value is listed in mapPanel_MouseDown. The TextChanged handlers of the four
        /// corner boxes do nothing while it is 1.
        /// </summary>
        public short drawState = 0;
        public double latMin;
        public double latMax;
        public double lonMin;
        public double lonMax;
        /// <summary>
        /// Pixel x of longitude 0 in Atlantic mode: lonToX adds it and xToLon subtracts it.
        /// </summary>
        private const int xOffsetAtlantic = 304;
        /// <summary>
        /// Pixel y of the equator: latToY(0) works out as tan(pi/4) = 1 and ln 1 = 0, so y = 0 +
        /// 168, and yToLat(168) returns 0.
        /// </summary>
        private const int yOffset = 168;
        public int magOffset;

        public WorldMap()
        {
            InitializeComponent();
        }

        private void worldMapImage_Loaded(Object sender, RoutedEventArgs e)
        {
            // Starts the image shifted left by one third of its rendered width; the arrow buttons
            // keep the offset between 0 and minus two thirds and wrap back to this value.
            TranslateTransform transform = new TranslateTransform(-1 * worldMapImage.ActualWidth / 3, 0);
            worldMapImage.RenderTransform = transform;
         
        }

        /// <summary>
        /// Removes every plotted point but leaves the rectangle, the fixed lines and drawState
        /// unchanged.
        /// </summary>
        public void reset()
        {
            pointCanvas.Children.Clear(); 
            
        }


        //left image navigation arrow
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {

            // Each step moves one eighteenth of the image width. For an 1800 pixel image the start
            // offset is -600 and steps are 100, so offsets go -500, -400, -300, -200, -100, and
            // the next click, which would reach 0, jumps back to -600.
            double tileWidth = worldMapImage.ActualWidth / 3 / 6;
            TranslateTransform transform;

            Matrix currentMatrix = worldMapImage.RenderTransform.Value;
            if (currentMatrix.OffsetX + tileWidth >= 0)
            {
                transform = new TranslateTransform(-1 * worldMapImage.ActualWidth / 3, 0);
            }
            else
            {
                transform = new TranslateTransform(worldMapImage.RenderTransform.Value.OffsetX + tileWidth, 0);
            }
            worldMapImage.RenderTransform = transform;
        }

        //right image navigation button
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {

            // Mirror of the left button: with an 1800 pixel image, offsets go -700 down to -1100,
            // and the step that would reach -1200 (two thirds of the width) returns to -600.
            double tileWidth = worldMapImage.ActualWidth / 3 / 6;
            TranslateTransform transform;
        
            Matrix currentMatrix = worldMapImage.RenderTransform.Value;

            if (currentMatrix.OffsetX - tileWidth <= -2 * (worldMapImage.ActualWidth / 3))
            {
                transform = new TranslateTransform(-1 * worldMapImage.ActualWidth / 3, 0);
            }
            else
            {
                transform = new TranslateTransform(worldMapImage.RenderTransform.Value.OffsetX - tileWidth, 0);
            }
            worldMapImage.RenderTransform = transform;
       
        }

        //Track canvas staring latitude textbox changed
        private void y_start_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skipped while a rectangle is being dragged. MouseMove rewrites the corner boxes
            // then, and redrawBoundBox would otherwise set drawState to 4 and end the drag early.
            if (drawState != 1)
            {
                if (checkLatText(y_start))
                    redrawBoundBox();
                else
                    boundingBox.Points.Clear();
            }
        }

        //Track canvas starting longitude textbox changed
        private void x_start_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            // Same guard as the latitude box; an invalid value turns the box red and removes the
            // rectangle.
            if (drawState != 1)
            {
                if (checkLonText(x_start))
                    redrawBoundBox();
                else
                    boundingBox.Points.Clear();
            }
        }

        //Track canvas end latitude textbox changed
        private void y_end_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (drawState != 1)
            {
                if (checkLatText(y_end))
                    redrawBoundBox();
                else
                    boundingBox.Points.Clear();
            }
        }

        //Track canvas ending longitude textbox changed
        private void x_end_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            if (drawState != 1)
            {
                if (checkLonText(x_end))
                    redrawBoundBox();
                else
                    boundingBox.Points.Clear();
            }
        }

        //checkbox fix latitude
        private void FixLatCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Fixed latitude and fixed longitude exclude each other. Checking this box empties the
            // longitude text, whose TextChanged handler then hides the longitude line. It also
            // moves a finished (4) or longitude-waiting (3) selection to state 2, so the next left
            // click chooses the latitude.
            if (fixLatCheckBox.IsChecked.Value)
            {
                // Red until a valid latitude is typed or picked, because the box starts empty.
                fixLatValueText.Background = Brushes.Red;
                fixLonCheckBox.IsChecked = false;
                fixLonValueText.IsEnabled = false;
                fixLonValueText.Text = "";
                fixLatValueText.IsEnabled = true;
                if (drawState == 4 || drawState == 3)
                    drawState = 2;
            }
            else
            {
                // Unchecking hides the line, and a selection still waiting for its latitude click
                // counts as finished.
                fixLatValueText.IsEnabled = false;
                fixLatValueText.Text = "";
                fixLatLine.Visibility = Visibility.Hidden;
                if (drawState == 2) { drawState = 4; }
            }
        }

        //checkbox fix longitude
        private void FixLonCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Same as the latitude checkbox with the roles swapped: a state of 4 or 2 becomes 3.
            if (fixLonCheckBox.IsChecked.Value)
            {
                fixLonValueText.Background = Brushes.Red;
                fixLatCheckBox.IsChecked = false;
                fixLatValueText.IsEnabled = false;
                fixLatValueText.Text = "";
                fixLonValueText.IsEnabled = true;
                if (drawState == 4 || drawState == 2)
                    drawState = 3;
            }
            else
            {
                fixLonValueText.IsEnabled = false;
                fixLonValueText.Text = "";
                fixLonLine.Visibility = Visibility.Hidden;
                if (drawState == 3) { drawState = 4; }
            }
        }

        //when right or left button pressed
        private void mapPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Positoin of mouse
            MouseDevice mouse = (MouseDevice)e.Device;
            // The position is relative to whichever element is directly under the pointer. The
            // (int) casts below truncate toward zero, so -12.7 degrees becomes -12.
            System.Windows.Point mousePosition = mouse.GetPosition(mouse.DirectlyOver);

            //Right click sets lat and lon, refreshes all other components
            if (mouse.RightButton == MouseButtonState.Pressed)
            {
                // A right click restarts the selection: clearBoundingBox sets drawState to 0, and
                // the truncated start coordinates go into the start boxes. If both buttons are
                // down, the left-button block below then sees state 0 and records a new start
                // point.
                clearBoundingBox();  
                int lon = (int)xToLon(mousePosition.X);
                int lat = (int)yToLat(mousePosition.Y);
                x_start.Text = lon.ToString();
                y_start.Text = lat.ToString();
            }

            //mouse left

            if (mouse.LeftButton == MouseButtonState.Pressed )
            {
                // A left click in state 1 only arrives when the button-up handler left the state
                // unchanged, that is, when the pointer was released on the same whole-degree start
                // point.
                switch (drawState)
                {
                    /*
                     * drawState:
                     * 
                     * 0 - Nothing selected
                     * 1 - First point selected
                     * 2 - Fix latitude selected
                     * 3 - fix longitude selected
                     * 4 - Shape drawn
                     * 
                     * the initial and "cleared" state is 0
                     * Clicking the left button samples and sets as bounding teh first point, sets drawState to 1 
                     * Clicking left button again samples bounding bounding point, draws bounding box, sets drawState to 4 (or 2/3 when a line is to be fixed)
                    */

                    case 0:
                        {
                            
                            //grab starting point and begin the drawing of the bounding box

                            //sets the vertex values of the bounding box so that the bounding box and its corners are always drawn 

                            boundingBoxStart = mouse.GetPosition(mouse.DirectlyOver);

                            //end draw state = 1
                            drawState += 1;
                        }
                        break;

                    case 1:
                        {
                            //bounding box already exists
                            //construct bounding box and possibly draw lines of fixed longitude or latitude
                            //set drawState = 4 if lines of longitude and latitude are not fixed by the user
                            //otherwise set drawState = 2 or 3

                            //update text boxes if the fields are updated incorrectly
                            checkLatText(y_end);
                            // Only recolors the end boxes; the state below advances whatever they
                            // hold.
                            checkLonText(x_end);
                            //construct bounding box
                            if (fixLatCheckBox.IsChecked == true) { drawState += 1; }
                            else if (fixLonCheckBox.IsChecked == true) { drawState += 2; }
                            else { drawState = 4; }
                        }
                        break;

                    // Writing the text fires fixLatValueText_TextChanged, which places the line
                    // from the truncated latitude. The assignments that follow then move it to the
                    // click's own y, without clamping.
                    case 2:
                        {
                            //fixLatCheckBox.IsChecked == true; fixed latitude
                            //get latitude from current point
                            this.fixLatValueText.Text = ((int)yToLat(mousePosition.Y)).ToString();

                            this.fixLatLine.X1 = 0;
                            this.fixLatLine.X2 = mapCanvas.Width;
                            this.fixLatLine.Y1 = mousePosition.Y;
                            this.fixLatLine.Y2 = mousePosition.Y;
                            this.fixLatLine.Visibility = Visibility.Visible;
                            drawState = 4;

                        }
                        break;
                    // Same for longitude, with a vertical line spanning the canvas height at the
                    // click's x.
                    case 3:
                        {
                            //fixLongCheckBox.IsChecked == true; fixed longitude
                            //get longitude from current point
                            this.fixLonValueText.Text = ((int)xToLon(mousePosition.X)).ToString();
                            this.fixLonLine.Y1 = 0;
                            this.fixLonLine.Y2 = mapCanvas.Height;
                            this.fixLonLine.X1 = mousePosition.X;
                            this.fixLonLine.X2 = mousePosition.X;
                            this.fixLonLine.Visibility = Visibility.Visible;
                            drawState = 4;
                           
                        }
                        break;
                    case 4:
                        {
                            // A click on a finished selection starts a new one at the click:
                            // everything is cleared, the start boxes get the truncated
                            // coordinates, and state 1 makes MouseMove stretch the rectangle from
                            // here.
                            clearBoundingBox();
                            int lon = (int)xToLon(mousePosition.X);
                            int lat = (int)yToLat(mousePosition.Y);
                            x_start.Text = lon.ToString();
                            y_start.Text = lat.ToString();
                            boundingBoxStart = mouse.GetPosition(mouse.DirectlyOver);
                            drawState = 1;
                        }
                        break;
                }
            }
        }
        
        //mouse left up
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
            //Positoin of mouse
            MouseDevice mouse = (MouseDevice)e.Device;
            System.Windows.Point mousePosition = mouse.GetPosition(mouse.DirectlyOver);
            int lon = (int)xToLon(mousePosition.X);
            int lat = (int)yToLat(mousePosition.Y);

            // Releasing the button in state 1 at a whole-degree position different from the start
            // ends the rectangle with the same transitions as a second click. Releasing on the
            // start position returns early and keeps state 1, so the selection continues as click,
            // move, click.
            if (drawState == 1)
            {
                // Int32.Parse relies on the start boxes holding integers, as written by MouseMove
                // in state 0, by a right click and by a state 4 click.
                if (lat == Int32.Parse(y_start.Text) && lon == Int32.Parse(x_start.Text))
                    return;
                //update text boxes
                checkLatText(y_end);
                checkLonText(x_end);

                if (fixLatCheckBox.IsChecked == true) { drawState += 1; }
                else if (fixLonCheckBox.IsChecked == true) { drawState += 2; }
                else { drawState = 4; }

            }
        }

        //mouse moves within canvas
        private void mapPanel_MouseMove(object sender, MouseEventArgs e)
        {
            //Position of cursor as mousePosition

            MouseDevice mouse = (MouseDevice)e.Device;
            System.Windows.Point mousePosition = mouse.GetPosition(mouse.DirectlyOver);

            //position of cursor as lat and lon 
            int lon = (int)xToLon(mousePosition.X);
            int lat = (int)yToLat(mousePosition.Y);

            switch (drawState)
            {
                //constantly set the values in the start point textboxes so that the latest value the user has clicked on is always set.
                
                //initial state
                case 0:
                    {
                        // Before the first click the start boxes track the pointer, so the first
                        // left click needs no text update of its own; the raw pixel position is
                        // shown too.
                        x_start.Text = lon.ToString();
                        y_start.Text = lat.ToString();
                        this.cursorX.Text = mousePosition.X.ToString();
                        this.cursorY.Text = mousePosition.Y.ToString();
                    }
                    break;

                    //user is drawing bounding box
                case 1:
                    {
                        // Rebuilds the closed polyline on each move from five points, the last
                        // repeating the first so all four sides are drawn. Writing the end boxes
                        // here causes no redraw because the TextChanged handlers ignore state 1.
                        boundingBox.Points.Clear();
                        x_end.Text = lon.ToString();
                        y_end.Text = lat.ToString();
                        boundingBoxEnd = mouse.GetPosition(mouse.DirectlyOver);
                        boundingBox.Points.Add(new System.Windows.Point(boundingBoxStart.X, boundingBoxStart.Y));//draw top left
                        boundingBox.Points.Add(new System.Windows.Point(boundingBoxEnd.X, boundingBoxStart.Y));//draw top right
                        boundingBox.Points.Add(new System.Windows.Point(boundingBoxEnd.X, boundingBoxEnd.Y));//draw bottom right
                        boundingBox.Points.Add(new System.Windows.Point(boundingBoxStart.X, boundingBoxEnd.Y));//draw bottom left
                        boundingBox.Points.Add(new System.Windows.Point(boundingBoxStart.X, boundingBoxStart.Y));//draw top left
                    }
                    break;

                //latitude is fixed
                case 2:
                    {
                        // Writing the fixed latitude box makes its TextChanged handler move the
                        // preview line to the pointer's latitude.
                        fixLatValueText.Text = lat.ToString();
                    }
                    break;

                //longitude is fixed
                case 3:
                    // Writing the box makes its TextChanged handler move the vertical preview line
                    // to the pointer's longitude.
                    fixLonValueText.Text = lon.ToString();
                    break;

            }
        }

        /// <summary>
        /// Parses the text as a double in the current culture and accepts -90 through 90 inclusive;
        /// empty or non-numeric text throws inside Parse and is caught. The box turns white on
        /// success and red otherwise, so calling this also updates the display.
        /// </summary>
        public bool checkLatText(TextBox text)
        {
            try
            {
                if (double.Parse(text.Text) < -90 || double.Parse(text.Text) > 90)
                {
                    text.Background = Brushes.Red;
                    return false;
                }
            }
            catch
            {
                text.Background = Brushes.Red;
                return false;
            }
            
            text.Background = Brushes.White;
            return true;
            
        }

        /// <summary>
        /// Same as checkLatText with the range -180 through 180; for example "180" is accepted and
        /// "180.5" is not.
        /// </summary>
        public bool checkLonText(TextBox text)
        {
            try
            {
                if (double.Parse(text.Text) < -180 || double.Parse(text.Text) > 180)
                {
                    text.Background = Brushes.Red;
                    return false;
                }
            }
            catch
            {
                text.Background = Brushes.Red;
                return false;
            }
            
            text.Background = Brushes.White;
            return true;
            
        }

        //redraws the bounding box based on the lat/lon textboxes
        private void redrawBoundBox() {

            // Draws only when all four boxes are valid. The && chain stops at the first invalid
            // box, so the boxes after it keep their previous color.
            if (checkLonText(x_start) && checkLatText(y_start) && checkLonText(x_end) && checkLatText(y_end))
            {

                // Longitudes go straight to pixels, but latitudes are first clamped to -71 through
                // 70 because latToY grows without bound toward the poles. For example, a typed 85
                // is drawn on the 70 line while the box still shows 85.
                double left = lonToX(Double.Parse(x_start.Text));
                double right = lonToX(Double.Parse(x_end.Text));
                double top = Double.Parse(y_start.Text);
                double bottom = Double.Parse(y_end.Text);

                if (top > 70)
                    top = 70;
                else if (top < -71)
                    top = -71;
                if (bottom > 70)
                    bottom = 70;
                else if (bottom < -71)
                    bottom = -71;

                top = latToY(top);
                bottom = latToY(bottom);

                boundingBox.Points.Clear();
                boundingBox.Points.Add(new System.Windows.Point(left, top));
                boundingBox.Points.Add(new System.Windows.Point(right, top));
                boundingBox.Points.Add(new System.Windows.Point(right, bottom));
                boundingBox.Points.Add(new System.Windows.Point(left, bottom));
                boundingBox.Points.Add(new System.Windows.Point(left, top));

                
                // A successful redraw marks the selection finished, whatever state it was in.
                drawState = 4;
            }
            else
            {
                //remove all points from bounding box
                boundingBox.Points.Clear();
            }
            
        }

        /// <summary>
        /// Draws a rectangle from caller-given longitudes x1, x2 and latitudes y1, y2, with the
        /// same clamping and projection as the text-driven version. It does not check the ranges or
        /// touch the text boxes, and it sets drawState to 4.
        /// </summary>
        public void redrawBoundBox(double x1, double x2, double y1, double y2) {

            x1 = lonToX(x1);
            x2 = lonToX(x2);
                    
            if (y1 > 70)
                y1 = 70;
            else if (y1 < -71)
                y1 = -71;
            if (y2 > 70)
                y2 = 70;
            else if (y2 < -71)
                y2 = -71;

            y1 = latToY(y1);
            y2 = latToY(y2);

                boundingBox.Points.Clear();
                boundingBox.Points.Add(new System.Windows.Point(x1, y1));
                boundingBox.Points.Add(new System.Windows.Point(x2, y1));
                boundingBox.Points.Add(new System.Windows.Point(x2, y2));
                boundingBox.Points.Add(new System.Windows.Point(x1, y2));
                boundingBox.Points.Add(new System.Windows.Point(x1, y1));
                drawState = 4;
        }

        /// <summary>
        /// Draws the vertical fixed-longitude line through the typed value over the full canvas
        /// height. It hides the line and turns the box red when the text is outside -180 to 180 or
        /// does not parse, including the empty text set by the checkbox handlers.
        /// </summary>
        private void fixLonValueText_TextChanged(object sender, TextChangedEventArgs e)
        {


            double lon;
            try
            {

                lon = Double.Parse(fixLonValueText.Text);
                if (lon < -180 || lon > 180)
                {
                    fixLonValueText.Background = Brushes.Red;
                    fixLonLine.Visibility = Visibility.Hidden;
                }
                else
                {
                    fixLonValueText.Background = Brushes.White;
                    fixLonLine.Y1 = 0;
                    fixLonLine.Y2 = mapCanvas.Height;
                    fixLonLine.X1 = lonToX(lon);
                    fixLonLine.X2 = lonToX(lon);
                    fixLonLine.Visibility = Visibility.Visible;

                }

            }
            catch
            {
                fixLonValueText.Background = Brushes.Red;
                fixLonLine.Visibility = Visibility.Hidden;

                return;
            }
        
        }

        /// <summary>
        /// Out-of-range or unparsable text hides the line. An accepted value is drawn at its own y
        /// if strictly inside -71 to 70, otherwise at the nearer bound, so 80 draws at 70 and -85
        /// at -71 while the box keeps the typed number.
        /// </summary>
        private void fixLatValueText_TextChanged(object sender, TextChangedEventArgs e)
        {


            double lat;
            try
            {

                lat = Double.Parse(fixLatValueText.Text);
                if (lat < -90 || lat > 90)
                {
                    fixLatValueText.Background = Brushes.Red;
                    fixLatLine.Visibility = Visibility.Hidden;

                }
                else
                {
                    //clamp lat and lat by using workaround
                    if (lat < 70 && lat > -71)
                    {

                        fixLatValueText.Background = Brushes.White;
                        fixLatLine.X1 = 0;
                        fixLatLine.X2 = mapCanvas.Width;
                        fixLatLine.Y1 = latToY(lat);
                        fixLatLine.Y2 = latToY(lat);
                        fixLatLine.Visibility = Visibility.Visible;
                    }
                    else if (lat >= 70)
                    {
                        fixLatValueText.Background = Brushes.White;
                        fixLatLine.X1 = 0;
                        fixLatLine.X2 = mapCanvas.Width;
                        fixLatLine.Y1 = latToY(70);
                        fixLatLine.Y2 = latToY(70);
                        fixLatLine.Visibility = Visibility.Visible;

                    }
                    else if (lat <= -71)
                    {
                        fixLatValueText.Background = Brushes.White;
                        fixLatLine.X1 = 0;
                        fixLatLine.X2 = mapCanvas.Width;
                        fixLatLine.Y1 = latToY(-71);
                        fixLatLine.Y2 = latToY(-71);
                        fixLatLine.Visibility = Visibility.Visible;
                    }

                }

            }
            catch
            {
                fixLatValueText.Background = Brushes.Red;
                fixLatLine.Visibility = Visibility.Hidden;
            }

           
        }

        /// <summary>
        /// Converts a pixel x to longitude, using the image's rendered width divided by 360 as
        /// pixels per degree. Atlantic mode is linear around xOffsetAtlantic, so x = 304 gives 0.
        /// Pacific mode measures from x = 26 up to x = 329, which maps to 180, and beyond 329
        /// counts up from -180: a point ten degrees' width past 329 gives 10 - 180 = -170.
        /// </summary>
        private double xToLon(double x)
        {

            double pixelWidthToDegrees = worldMapImage.ActualWidth / 360;

            if (mapAtlanticRadio.IsChecked == true)
            {
                x -= xOffsetAtlantic;
                x /= pixelWidthToDegrees;

            }
            else
            {

                if (x <= 26)
                {
                    x -= 26;
                    x /= pixelWidthToDegrees;
                }
                else if (x == 329)
                {
                    x = 180;
                }
                else if (x > 26 && x < 329)
                {
                    x -= 26;
                    x /= pixelWidthToDegrees;
                }
                else if (x > 329)
                {
                    x -= 329;
                    x /= pixelWidthToDegrees;
                    x = 180 - x;
                    x *= -1;
                    // A result between 0 and 1 becomes -180; this happens when x lies between 180
                    // and 181 degrees' width past 329.
                    if (x < 1 && x > 0)
                    {
                        x = -180;
                    }
                }
                else
                {
                    // Reached only when x fails every comparison above, as NaN does.
                    x = 0;
                }
            }
                
            return x;
        }

        /// <summary>
        /// Works in the opposite direction to xToLon. Atlantic mode uses a fixed factor instead of
        /// the image width, so lon 0 lands on 304 and lon 10 on about 320.9. Pacific mode puts -14
        /// through 180 on one linear scale starting at 26, with 180 pinned to 329. Longitudes below
        /// -14 are measured back from the right edge, and values outside -180 to 180 return 0.
        /// </summary>
        private double lonToX(double lon)
        {

            //determine how many pixels 1 lon is 
            double pixelWidthToDegrees = worldMapImage.ActualWidth / 360;
            if (mapAtlanticRadio.IsChecked == true)
            {
                return (lon * 1.6888888888888888888888888888889) + xOffsetAtlantic;

            }
            else
            {
                 
                if (lon <= 0 && lon >= -14)
                {
                    double result = lon * pixelWidthToDegrees;
                    result += 26;
                    return result;
                }
                else if (lon == 180)
                {
                    return 329;
                }
                else if (lon > 0 && lon <= 180)
                {
                    double result = lon * pixelWidthToDegrees;
                    result += 26;
                    return result;
                }
                else if (lon >= -180 && lon < -14)
                {
                    // Example for lon -30 with a 720 pixel image (2 pixels per degree): 720 - 60 +
                    // 28 = 688.
                    lon *= -1;
                    lon *= pixelWidthToDegrees;
                    lon = worldMapImage.ActualWidth - lon + (14 * pixelWidthToDegrees);
                    return lon;
                }
                else { return 0; }
            }
        }

       /// <summary>
       /// Shifts y so the equator row is 0 and upward is positive, then takes lat =
       /// 2·atan(e^(y/95)) − π/2 in degrees. For example, y = 168 − 95 = 73 gives 2·atan(e) − π/2 ≈
       /// 0.866 rad ≈ 49.6 degrees.
       /// </summary>
       private double yToLat(double y)
        {
            y = (-1 * (y - yOffset));

            // the worldmap is a mercator projection, so I will use the MercMaths equations
            //going from mercator projection to latitude
            double lat = (((2 * (Math.Atan(Math.Exp(y / 95)))) - (Math.PI / 2))) * (180 / (Math.PI));
            return lat;
        }

        //going from latitude to mercator projection
        private double latToY(double lat) {


            // Exact inverse of yToLat: y = 168 − 95·ln(tan((lat + 90°)/2)), so 49.6 degrees gives
            // tan(69.8°) ≈ e and y = 73. Higher latitudes give smaller y, and ±90 have no finite
            // result, which is why callers clamp.
            double y = lat / (180 / (Math.PI));
            y += Math.PI / 2;
            y /= 2;
            y = Math.Tan(y);
            y = Math.Log(y);
            y *= 95;
            y = -1 * y;
            y += yOffset;
            return y;
        }

        /// <summary>
        /// Returns the selection to its initial state. drawState becomes 0 first, so the
        /// TextChanged handlers fired by emptying the boxes are not suppressed: they mark the empty
        /// boxes red and hide the fixed lines. Points on pointCanvas are kept.
        /// </summary>
        private void clearBoundingBox()
        {
            drawState = 0;
            x_start.Text = "";
            x_end.Text = "";
            y_start.Text = "";
            y_end.Text = "";
            boundingBox.Points.Clear();
            this.fixLatLine.Visibility = Visibility.Hidden;
            this.fixLonLine.Visibility = Visibility.Hidden;
            this.fixLatValueText.Text = "";
            this.fixLonValueText.Text = "";
        }

        //overload function to draw a point, calls plotpoint(PositionItem, Brushes.Yellow)
        public void plotPoint(PositionListItem item)
        {
            plotPoint(item, Brushes.Yellow);
        }

        /// <summary>
        /// Adds a 5 by 5 ellipse to pointCanvas, moved by a translate transform to the pixel
        /// position of the item's _lon and _lat in the current map mode. Points stay until reset or
        /// a map mode switch removes them.
        /// </summary>
        public void plotPoint(PositionListItem item, Brush brush)
        {
            Ellipse ell = new Ellipse();
            ell.StrokeThickness = 5;
            ell.Width = 5;
            ell.Height = 5;
            ell.Stroke = brush;
            TranslateTransform tr = new TranslateTransform(lonToX(item._lon), latToY(item._lat));
            ell.RenderTransform = tr;
            pointCanvas.Children.Add(ell);
            //add it to point canvas
           
        }

        //event handler when pacific mode is turned on
        private void mapPacificRadio_Checked(object sender, RoutedEventArgs e)
        {
            //mapAtlanticRadio is null while the XAML is still being loaded
            if (mapAtlanticRadio != null)
            {
                // Pixel positions depend on the mode, so the rectangle, the fixed lines and the
                // points are discarded when switching. The other radio is unchecked and the two
                // map images swap by opacity.
                clearBoundingBox();
                pointCanvas.Children.Clear();
                this.mapAtlanticRadio.IsChecked = false;
                this.worldMapImage.Opacity = 0;
                this.worldMapImagePacific.Opacity = 100;
            }
        }

        //event handler when atlantic mode is turned on
        private void mapAtlanticRadio_Checked(object sender, RoutedEventArgs e)
        {
            //mapPacificRadio is null while the XAML is still being loaded
            if (mapPacificRadio != null)
            {
                // Same switch in the other direction, showing the Atlantic image.
                clearBoundingBox();
                pointCanvas.Children.Clear();
                this.mapPacificRadio.IsChecked = false;
                this.worldMapImagePacific.Opacity = 0;
                this.worldMapImage.Opacity = 100;
            }
        }

        private void distFilterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            
            // The daily distance box is usable only while its checkbox is ticked.
            this.dailyDistFilterText.IsEnabled = this.distFilterCheckBox.IsChecked.Value;
        }

        private void avgFilterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.averagingText.IsEnabled = this.avgFilterCheckBox.IsChecked.Value;
        }

        private void averagingText_TextChanged(object sender, TextChangedEventArgs e)
        {
            int temp = 0;
            // Any text that is not a whole number in Int32 range, including empty text, shows red.
            if (Int32.TryParse(this.averagingText.Text, out temp))
            {
                this.averagingText.Background = Brushes.White;   
            }
            else
            {
                this.averagingText.Background = Brushes.Red;
            }
        }

        private void dailyDistFilterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            int temp = 0;
            if (Int32.TryParse(this.dailyDistFilterText.Text, out temp))
            {
                this.dailyDistFilterText.Background = Brushes.White;
            }
            else
            {
                this.dailyDistFilterText.Background = Brushes.Red;
            }
        }

        private void fixMagOffCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.fixMagOffCheckBox.IsChecked.Value)
                this.fixMagOffValueText.IsEnabled = true;
            else
                this.fixMagOffValueText.IsEnabled = false;
        }

        private void fixMagOffValueText_TextChanged(object sender, TextChangedEventArgs e)
        {
            //check to see if int
            try
            {
                // Empty text leaves the previous background in place, unlike the other numeric
                // boxes, while any other text that is not an integer turns red.
                System.Int32.Parse(this.fixMagOffValueText.Text);
                this.fixMagOffValueText.Background = Brushes.White;
            }
            catch
            {
                if (this.fixMagOffValueText.Text != "")
                    this.fixMagOffValueText.Background = Brushes.Red;
            }
        }

        private void ClockOffCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.ClockOffCheckBox.IsChecked.Value)
                this.ClockOffValueText.IsEnabled = true;
            else
                this.ClockOffValueText.IsEnabled = false;
        }

        private void startDateFilterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.startDateFilterCheckBox.IsChecked.Value)
            {
                // Shows the start date calendar while the filter is on; Collapsed also frees its
                // layout space.
                this.startDateCalendar.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.startDateCalendar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void endDateFilterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.endDateFilterCheckBox.IsChecked.Value)
            {
                this.endDateCalendar.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.endDateCalendar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void lonConfidenceFilterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.lonConfidenceFilterCheckBox.IsChecked.Value)
            {
                this.lonConfidenceText.IsEnabled = true;
            }
            else
            {
                this.lonConfidenceText.IsEnabled = false;
            }
        }

        private void lonConfidenceText_TextChanged(object sender, TextChangedEventArgs e)
        {
            int temp = 0;
            // Same integer check as averagingText: white for a whole number, red otherwise.
            if (Int32.TryParse(this.lonConfidenceText.Text, out temp))
            {
                this.lonConfidenceText.Background = Brushes.White;
            }
            else
            {
                this.lonConfidenceText.Background = Brushes.Red;
            }
        }
    }
}
