/*
 * Backs a WPF weight-tracking window. It holds a target date, loads daily weight records for a
 * span of months through DailyWeightManager, and draws weight, body-fat percentage or fat weight
 * as polylines, markers and scales on the view's graphCanvas. Each date-moving method changes
 * TargetDate and then calls DrawGraph, which reloads the month range, replaces _list and rebuilds
 * every canvas child. _list is assigned only in DrawGraph, and DrawGraph reads many of View's
 * controls, so View must be set and a draw must run before the query methods use _list. Edited
 * months collect in _editMonths until SaveEditMonthsDataToFile writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WRecG.Common;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media;
using WRecG.Model;
using WRecG.View;

namespace WRecG.ViewModel
{
    /// <summary>
    /// Drawing state is not kept between draws: every DrawGraph clears the canvas and reads the
    /// chosen month count, plotted items, line width and check boxes from View again.
    /// </summary>
    public class MainWindowViewModel
    {
        /// <summary>
        /// Base stroke widths; most drawn strokes multiply them by the 1, 2, 3 or 6 factor from
        /// getThicknessWeight.
        /// </summary>
        private const double LineStrokeThicknessLight = 0.2;
        private const double LineStrokeThicknessNormal = 0.5;
        private const double LineStrokeThicknessSemiBold = 1;
        private const double LineStrokeThicknessBold = 1.5;
        private const double LineStrokeThicknessExBold = 3;

        /// <summary>
        /// Bottom margin in pixels, subtracted with one more pixel from the canvas height to get
        /// the y of a series minimum.
        /// </summary>
        private const double GraphYMargin = 20;

        /// <summary>
        /// Horizontal pixels per day, so a 31-day month spans 155 pixels.
        /// </summary>
        private const double PointXSpaceUnit = 5;
        /// <summary>
        /// Used both as vertical headroom when scaling values to the canvas height and as the width
        /// of the right-hand sub-scale strip that the goal line stops short of.
        /// </summary>
        private const double SubScaleWidth = 40;

        /// <summary>
        /// Markers are placed by their top-left corner, so the radius is subtracted to center them
        /// on a point.
        /// </summary>
        private const double MarkerDiameter = 3;
        private const double MarkerRadius = MarkerDiameter / 2;

        private DailyWeightManager _dailyWeightDatas;
        /// <summary>
        /// Stays null until the first DrawGraph, and is replaced by the manager's List on each
        /// later draw.
        /// </summary>
        private IList<DailyWeightData> _list;
        /// <summary>
        /// yyyyMM keys of months to write; the set ignores repeats, so marking a month twice writes
        /// it once.
        /// </summary>
        private HashSet<string> _editMonths;
        
        public DateTime TargetDate { get; private set; }
        /// <summary>
        /// Set from outside after construction; DrawGraph and the helpers it calls read this view's
        /// controls directly.
        /// </summary>
        public MainWindow View { get; set; }

        /// <summary>
        /// Only the date and the storage are set here; no data is loaded until the first DrawGraph.
        /// </summary>
        public MainWindowViewModel(string configFolderPath)
        {
            this.TargetDate = System.DateTime.Today;
            this._dailyWeightDatas = new DailyWeightManager(configFolderPath);
            this._editMonths = new HashSet<string>();
        }

        /// <summary>
        /// The set is not cleared after writing, so months stay marked for later saves.
        /// </summary>
        public bool SaveEditMonthsDataToFile(out IList<string> errorMessages)
        {
            // Writes every month marked by EditMonthsSave.
            return this._dailyWeightDatas.WriteDailyWeightData(this._editMonths.ToArray(), out errorMessages);
        }

        public bool DeleteTargetMonthFile(string yyyymm, out IList<string> errorMessages)
        {
            return this._dailyWeightDatas.DeleteDailyWeightData(yyyymm, out errorMessages);
        }

        public bool ExportCsvFile(string filePath, out IList<string> errorMessages)
        {
            return this._dailyWeightDatas.WriteCsvFile(filePath, out errorMessages);
        }

        /// <summary>
        /// Imported months are marked for the next SaveEditMonthsDataToFile, as EditMonthsSave
        /// marks TargetDate's month.
        /// </summary>
        public bool ImportCsvFile(string filePath, string dateTime, out IList<string> errorMessages)
        {
            return this._dailyWeightDatas.ReadCsvFile(filePath, dateTime, this._editMonths, out errorMessages);
        }

        /// <summary>
        /// Returns month + 1 yyyyMM strings, oldest first, starting month months before targetDate.
        /// For month = 3 it yields four strings, from three months back up to targetDate's month,
        /// one month more than DrawVerticalMonthLine lays out.
        /// </summary>
        private string[] GetMonthArray(DateTime targetDate, int month)
        {
            string[] result = new string[month + 1];

            DateTime wkDate = targetDate.AddMonths(-month);
            for (int i = 0; i < month + 1; i++)
            {
                result[i] = wkDate.ToString(@"yyyyMM");
                wkDate = wkDate.AddMonths(1);
            }

            return result;
        }

        /// <summary>
        /// The first checked button wins. If none is checked, 0 makes DrawGraph lay out no months
        /// and plot nothing, because its start month then falls after its end month.
        /// </summary>
        private int GetNumberOfViewMonths()
        {
            if (this.View.viewMonth1Button.IsChecked == true)
                return 1;

            if (this.View.viewMonth2Button.IsChecked == true)
                return 2;

            if (this.View.viewMonth3Button.IsChecked == true)
                return 3;

            if (this.View.viewMonth6Button.IsChecked == true)
                return 6;

            if (this.View.viewMonth12Button.IsChecked == true)
                return 12;

            return 0;
        }

        /// <summary>
        /// Item IDs: 2 plots fat weight on the right axis, 3 plots fat weight on the shared left
        /// axis plus fat percentage on the right, and 1 or 0 falls to the weight-and-fat-percentage
        /// default in DrawGraph.
        /// </summary>
        private int GetNumberOfViewItemID()
        {
            if (this.View.weightAndFatPercentageButton.IsChecked == true)
                return 1;

            if (this.View.weightAndFatWeightButton.IsChecked == true)
                return 2;
            
            if (this.View.weightWithFatWeightAndFatPercentageButton.IsChecked == true)
                return 3;

            return 0;
        }
        
        /// <summary>
        /// Only the first record with the given date is used. With no record, weight and fat stay
        /// null and memo stays empty. A stored fat value of 0 comes back as null, matching the
        /// 0-means-no-reading rule used when drawing.
        /// </summary>
        public void GetTargetDateParam(string yyyymmdd, out double? weight, out double? bodyFatPercentage, out string memo)
        {
            weight = null;
            bodyFatPercentage = null;
            memo = string.Empty;

            IEnumerable<DailyWeightData> list = this._list.Where(x => x.Date == yyyymmdd);
            foreach (DailyWeightData data in list)
            {
                weight = data.Weight;
                if (data.BodyFatPercentage != 0)
                    bodyFatPercentage = data.BodyFatPercentage;
                memo = data.Memo;
                break;
            }
        }
        /// <summary>
        /// The record always takes TargetDate's day, not a date from the caller, and a missing fat
        /// percentage is stored as 0. The graph is not redrawn and the month is not marked for
        /// saving; EditMonthsSave does the marking.
        /// </summary>
        public void SaveTargetDate(double weight, double? fatPer, string memo, string dateTime)
        {
            string date = this.TargetDate.ToString(@"yyyyMMdd");
            double fatPercentage = !fatPer.HasValue ? 0.0 : (double)fatPer;
            DailyWeightData dailyWeightData = new DailyWeightData(date, weight, fatPercentage, memo, string.Empty, string.Empty);
            this._dailyWeightDatas.AddDailyWeightData(dailyWeightData, dateTime);
        }

        /// <summary>
        /// Returns a new list. Ordering by the yyyyMMdd Date string is chronological because the
        /// strings have a fixed width.
        /// </summary>
        public IList<DailyWeightData> GetTargetMonthDailyWeightDatas(string yyyymm)
        {
            List<DailyWeightData> result = new List<DailyWeightData>();
            var list = this._list.Where(x => x.YearMonth == yyyymm).OrderBy(x => x.Date);
            foreach (DailyWeightData data in list)
            {
                result.Add(data);
            }

            return result;
        }

        /// <summary>
        /// Counts only what the last DrawGraph loaded into _list.
        /// </summary>
        public int GetTargetMonthDailyWeightDataCount(string yyyymm)
        {
            return this._list.Where(x => x.YearMonth == yyyymm).Count();
        }

        /// <summary>
        /// Each date-moving method below follows the same order: change TargetDate, redraw for the
        /// new date, then return the display string.
        /// </summary>
        public string SetTodayToTargetDate()
        {
            this.TargetDate = System.DateTime.Today;
            DrawGraph(this.TargetDate);

            return GetTargetDateFormattingString();
        }

        public string SetPrevDayToTargetDate()
        {
            this.TargetDate = this.TargetDate.AddDays(-1);

            DrawGraph(this.TargetDate);

            return GetTargetDateFormattingString();
        }

        public string SetNextDayToTargetDate()
        {
            this.TargetDate = this.TargetDate.AddDays(1);

            DrawGraph(this.TargetDate);

            return GetTargetDateFormattingString();
        }


        public string SetPrevMonthToTargetDate()
        {
            // AddMonths keeps the day number but clamps it to the end of a shorter month, so the
            // 31st moved into a 30-day month becomes the 30th.
            this.TargetDate = this.TargetDate.AddMonths(-1);

            DrawGraph(this.TargetDate);

            return GetTargetDateFormattingString();
        }

        public string SetNextMonthToTargetDate()
        {
            this.TargetDate = this.TargetDate.AddMonths(1);

            DrawGraph(this.TargetDate);

            return GetTargetDateFormattingString();
        }

        /// <summary>
        /// Removes only the first record with that date, and only from _list. Nothing is marked for
        /// saving, and an unknown date is silently ignored.
        /// </summary>
        public void DeleteData(string yyyymmdd)
        {
            for(int i=0;i<this._list.Count;i++)
            {
                if (this._list[i].Date == yyyymmdd)
                {
                    this._list.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Marks the month of TargetDate at the time of the call, so it must run before TargetDate
        /// moves to another month.
        /// </summary>
        public void EditMonthsSave()
        {
            this._editMonths.Add(this.TargetDate.ToString(@"yyyyMM"));
        }

        public void ReDrawGraph()
        {
            DrawGraph(this.TargetDate);
        }

        /// <summary>
        /// Maps the selected line-gallery item to a stroke multiplier: line1 gives 2, line2 gives
        /// 3, line3 gives 6, and anything else gives 1.
        /// </summary>
        private int getThicknessWeight()
        {
            int thickWeight = 1;
            if (this.View.lineGallery.SelectedItem == this.View.line1)
                thickWeight = 2;
            else if (this.View.lineGallery.SelectedItem == this.View.line2)
                thickWeight = 3;
            else if (this.View.lineGallery.SelectedItem == this.View.line3)
                thickWeight = 6;
            return thickWeight;
        }

        /// <summary>
        /// Redraws from scratch in this order: reload data, clear the canvas, size it, draw month
        /// lines, compute value ranges, build the series polylines and markers, then add scales and
        /// the goal line. Children added later draw over earlier ones, so the polylines cover the
        /// markers and the month lines.
        /// </summary>
        private void DrawGraph(DateTime targetDate)
        {
            try
            {
                // A failed read shows its message and drawing goes on with whatever the manager's
                // List then holds.
                this._dailyWeightDatas.ReadDailyWeightData(GetMonthArray(targetDate, GetNumberOfViewMonths()));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            this._list = this._dailyWeightDatas.List;

            this.View.graphCanvas.Children.Clear();

            int thickWeight = getThicknessWeight();

            int numberOfViewMonths = this.GetNumberOfViewMonths();
            // Each width is the most days the span can hold times 5 pixels: 31 days gives 155, 62
            // gives 310, 92 gives 460, 184 gives 920 and 366 gives 1830.
            switch (numberOfViewMonths)
            {
                case 1:
                    this.View.graphCanvas.Width = 155.0;
                    break;

                case 2:
                    this.View.graphCanvas.Width = 310.0;
                    break;

                case 3:
                    this.View.graphCanvas.Width = 460.0;
                    break;

                case 6:
                    this.View.graphCanvas.Width = 920.0;
                    break;

                case 12:
                    this.View.graphCanvas.Width = 1830.0;
                    break;

                default:
                    this.View.graphCanvas.Width = 155.0;
                    break;
            }

            Dictionary<string, double> xOffsets;

            // xOffsets maps each shown yyyyMM to the x where that month starts, and the plotting
            // loop below looks up every point's month in it.
            DrawVerticalMonthLine(numberOfViewMonths, out xOffsets);
            
            // Covers the same months as the month lines, from numberOfViewMonths - 1 months before
            // TargetDate through TargetDate's month.
            var startYM = TargetDate.AddMonths(-(numberOfViewMonths - 1)).ToString("yyyyMM");
            var endYM = TargetDate.ToString("yyyyMM");
            // With no records in range, the canvas keeps only the month lines. This check also
            // keeps the Min and Max calls below from running on an empty sequence.
            if (_list.Where(x => WhereBetweenMonth(x.YearMonth, startYM, endYM)).Count() == 0)
                return;

            // The weight range is widened to include the goal weight, so the goal line always
            // falls inside the plotted band; a goal weight of 0 is unset and widens nothing. It is
            // then floored or ceilinged to whole kg, which the 1 kg main scale steps rely on.
            double minWeight = _list.Where(x => WhereBetweenMonth(x.YearMonth, startYM, endYM)).Select(x => x.Weight).Min();
            if (Properties.Settings.Default.TargetWeight != 0.0 && minWeight > Properties.Settings.Default.TargetWeight)
                minWeight = Properties.Settings.Default.TargetWeight;
            minWeight = Math.Floor(minWeight);

            double maxWeight = _list.Where(x => WhereBetweenMonth(x.YearMonth, startYM, endYM)).Select(x => x.Weight).Max();
            if (maxWeight < Properties.Settings.Default.TargetWeight)
                maxWeight = Properties.Settings.Default.TargetWeight;
            maxWeight = Math.Ceiling(maxWeight);

            // A fat value of 0 means no reading, so the minimums skip it; they are 0 only when no
            // day in the range has fat data.
            double minFatPer = _list.Where(x => WhereBetweenMonth(x.YearMonth, startYM, endYM) && x.BodyFatPercentage > 0).Select(x => x.BodyFatPercentage).DefaultIfEmpty().Min();
            minFatPer = Math.Floor(minFatPer);

            // The maximums are not filtered, so they are 0 only when no day in range has fat data.
            // That 0 is what the view-3 check and ZeroExclude react to.
            double maxFatPer = _list.Where(x => WhereBetweenMonth(x.YearMonth, startYM, endYM)).Select(x => x.BodyFatPercentage).Max();
            maxFatPer = Math.Ceiling(maxFatPer);

            double minFatWeight = _list.Where(x => WhereBetweenMonth(x.YearMonth, startYM, endYM) && x.AmountOfFat > 0).Select(x => x.AmountOfFat).DefaultIfEmpty().Min();
            minFatWeight = Math.Floor(minFatWeight);

            double maxFatWeight = _list.Where(x => WhereBetweenMonth(x.YearMonth, startYM, endYM)).Select(x => x.AmountOfFat).Max();
            maxFatWeight = Math.Ceiling(maxFatWeight);

            Polyline WeightLine = new Polyline();
            WeightLine.StrokeLineJoin = System.Windows.Media.PenLineJoin.Miter;
            WeightLine.StrokeThickness = LineStrokeThicknessNormal * thickWeight;

            Polyline FatWeightLine = new Polyline();
            FatWeightLine.StrokeThickness = LineStrokeThicknessNormal * thickWeight;
            FatWeightLine.StrokeLineJoin = System.Windows.Media.PenLineJoin.Miter;
            FatWeightLine.Stroke = Brushes.OrangeRed;

            // This one polyline plots fat weight in view 2 and fat percentage in every other view;
            // its stroke is set in the switch below.
            Polyline FatPercentageLine = new Polyline();
            FatPercentageLine.StrokeLineJoin = System.Windows.Media.PenLineJoin.Miter;

            // Dash pattern shared by dashed series and scale lines: a dash of 1 and a gap of 1.5,
            // which WPF scales by each shape's stroke thickness.
            DoubleCollection doubleCollection = new DoubleCollection();
            doubleCollection.Add(1);
            doubleCollection.Add(1.5);

            int numberOfViewItems = GetNumberOfViewItemID();
            switch (numberOfViewItems)
            {
                case 2:
                    WeightLine.Stroke = Brushes.DodgerBlue;
                    FatPercentageLine.StrokeThickness = LineStrokeThicknessNormal * thickWeight;
                    FatPercentageLine.Stroke = Brushes.OrangeRed;
                    break;

                case 3:
                    WeightLine.Stroke = Brushes.DodgerBlue;
                    FatPercentageLine.StrokeThickness = LineStrokeThicknessSemiBold * thickWeight;
                    FatPercentageLine.Stroke = Brushes.LightPink;
                    FatPercentageLine.StrokeDashArray = doubleCollection;
                    break;

                default:
                    WeightLine.Stroke = Brushes.DodgerBlue;
                    FatPercentageLine.StrokeThickness = LineStrokeThicknessSemiBold * thickWeight;
                    FatPercentageLine.Stroke = Brushes.LightPink;
                    FatPercentageLine.StrokeDashArray = doubleCollection;
                    break;
            }

            var showMinWeight = minWeight;
            var showMaxWeight = maxWeight;

            // In view 3, fat weight shares the left weight axis, so the shared range is widened to
            // cover it. It is left alone when the fat min or max is 0, which happens only when no
            // day in the range has fat data.
            if (numberOfViewItems == 3)
            {
                if (minFatWeight == 0 || maxFatWeight == 0)
                { }
                else
                {
                    if (showMinWeight > minFatWeight)
                        showMinWeight = minFatWeight;

                    if (showMaxWeight < maxFatWeight)
                        showMaxWeight = maxFatWeight;
                }
            }

            // Pixels per unit. It maps the range minimum to canvasDrawableHeight and the maximum
            // to 19 pixels from the top. For a 300-pixel-high canvas and weights 60 to 70, the
            // unit is 260 / 10 = 26, so 65 kg lands at 279 - 5 * 26 = 149.
            double leftYDivisionUnitWeight = (this.View.graphCanvas.Height - SubScaleWidth) / ZeroExclude(showMaxWeight, showMinWeight);
            double rightYDivisionUnit;
            if (numberOfViewItems == 2)
                rightYDivisionUnit = (this.View.graphCanvas.Height - SubScaleWidth) / ZeroExclude(maxFatWeight, minFatWeight);
            else
                rightYDivisionUnit = (this.View.graphCanvas.Height - SubScaleWidth) / ZeroExclude(maxFatPer, minFatPer);

            // The y of a series minimum: canvas height less 1 pixel and the bottom margin.
            double canvasDrawableHeight = this.View.graphCanvas.Height - 1 - GraphYMargin;

            var list = _list.Where(x => WhereBetweenMonth(x.YearMonth, startYM, endYM)).OrderBy(x => x.Date);

            // Records whether any fat point was plotted; the right sub-scale is drawn only if one
            // was.
            bool isFatDisp = false;

            foreach (DailyWeightData data in list)
            {
                // Every record here passed the same month filter used to build xOffsets, so the
                // key is always present.
                double monthOffset = xOffsets[data.YearMonth];
                // Months are laid end to end. In the second month of a view whose first month
                // starts at 0 and spans 155 pixels, a record with DayNumber 1 lands at x = 155 + 5
                // - 1 = 159.
                double dayOffset = monthOffset + data.DayNumber * PointXSpaceUnit - 1;

                double y = canvasDrawableHeight - (data.Weight - showMinWeight) * leftYDivisionUnitWeight;

                WeightLine.Points.Add(new Point(dayOffset, y));
                // Markers share the series color and are added to the canvas right away, before
                // the polylines.
                if (this.View.markerCheck.IsChecked == true)
                {
                    Ellipse ellipse = EllipseFactory(WeightLine.Stroke);
                    this.View.graphCanvas.Children.Add(ellipse);
                    Canvas.SetLeft(ellipse, dayOffset - MarkerRadius);
                    Canvas.SetTop(ellipse, y - MarkerRadius);
                }

                // Fat weight only joins the left axis in view 3, and days with no fat reading are
                // skipped, so the line joins only days that have one.
                if (numberOfViewItems == 3 && data.AmountOfFat > 0)
                {
                    y = canvasDrawableHeight - (data.AmountOfFat - showMinWeight) * leftYDivisionUnitWeight;
                    FatWeightLine.Points.Add(new Point(dayOffset, y));
                    if (this.View.markerCheck.IsChecked == true)
                    {
                        Ellipse ellipse = EllipseFactory(FatWeightLine.Stroke);
                        this.View.graphCanvas.Children.Add(ellipse);
                        Canvas.SetLeft(ellipse, dayOffset - MarkerRadius);
                        Canvas.SetTop(ellipse, y - MarkerRadius);
                    }
                }

                // In view 2 the right axis carries fat weight, measured from minFatWeight. Other
                // views put fat percentage there, measured from minFatPer. Both use
                // rightYDivisionUnit.
                if (numberOfViewItems == 2)
                {
                    if (data.AmountOfFat > 0)
                    {
                        isFatDisp = true;
                        y = canvasDrawableHeight - (data.AmountOfFat - minFatWeight) * rightYDivisionUnit;
                        FatPercentageLine.Points.Add(new Point(dayOffset, y));
                        if (this.View.markerCheck.IsChecked == true)
                        {
                            Ellipse ellipse = EllipseFactory(FatPercentageLine.Stroke);
                            this.View.graphCanvas.Children.Add(ellipse);
                            Canvas.SetLeft(ellipse, dayOffset - MarkerRadius);
                            Canvas.SetTop(ellipse, y - MarkerRadius);
                        }
                    }
                }
                else
                {
                    if (data.BodyFatPercentage > 0)
                    {
                        isFatDisp = true;
                        y = canvasDrawableHeight - (data.BodyFatPercentage - minFatPer) * rightYDivisionUnit;
                        FatPercentageLine.Points.Add(new Point(dayOffset, y));
                        if (this.View.markerCheck.IsChecked == true)
                        {
                            Ellipse ellipse = EllipseFactory(FatPercentageLine.Stroke);
                            this.View.graphCanvas.Children.Add(ellipse);
                            Canvas.SetLeft(ellipse, dayOffset - MarkerRadius);
                            Canvas.SetTop(ellipse, y - MarkerRadius);
                        }
                    }
                }
            }

            // A polyline with one point draws no segment, so a second point 1.5 pixels to the
            // right is added and the stroke thickened, turning a lone reading into a visible dash.
            if (WeightLine.Points.Count == 1)
            {
                WeightLine.Points.Add(new Point(WeightLine.Points[0].X + MarkerRadius, WeightLine.Points[0].Y));
                WeightLine.StrokeThickness = LineStrokeThicknessBold * thickWeight;
            }
            if (FatWeightLine.Points.Count == 1)
            {
                FatWeightLine.Points.Add(new Point(FatWeightLine.Points[0].X + MarkerRadius, FatWeightLine.Points[0].Y));
                FatWeightLine.StrokeThickness = LineStrokeThicknessBold * thickWeight;
            }
            if (FatPercentageLine.Points.Count == 1)
            {
                FatPercentageLine.Points.Add(new Point(FatPercentageLine.Points[0].X + MarkerRadius, FatPercentageLine.Points[0].Y));
                FatPercentageLine.StrokeThickness = LineStrokeThicknessBold * thickWeight;
            }

            // FatWeightLine joins the canvas only in view 3; in other views it never gets points.
            this.View.graphCanvas.Children.Add(WeightLine);
            if (numberOfViewItems == 3)
            {
                this.View.graphCanvas.Children.Add(FatWeightLine);
            }
            this.View.graphCanvas.Children.Add(FatPercentageLine);

            string wkString = @"(kg)";
            // Horizontal guides every 1 kg across the full width. The minimum and maximum are
            // whole numbers, so the loop ends exactly on showMaxWeight, and the top label gets the
            // unit suffix.
            if (this.View.mainScaleCheck.IsChecked == true)
            {
                for (double ikg = showMinWeight; ikg <= showMaxWeight; ikg += 1)
                {
                    Line _line = new Line();
                    _line.StrokeThickness = LineStrokeThicknessNormal;
                    _line.Stroke = Brushes.DodgerBlue;
                    _line.StrokeDashArray = doubleCollection;
                    _line.X1 = 0;
                    _line.X2 = this.View.graphCanvas.Width;
                    double y = canvasDrawableHeight - (ikg - showMinWeight) * leftYDivisionUnitWeight;
                    _line.Y1 = y;
                    _line.Y2 = y;
                    this.View.graphCanvas.Children.Add(_line);

                    Label _label = new Label();
                    _label.Content = ikg;
                    if (ikg == showMaxWeight)
                        _label.Content += wkString;
                    _label.FontSize = 8;
                    _label.Foreground = Brushes.Gray;
                    this.View.graphCanvas.Children.Add(_label);
                    // Labels sit 15 pixels left of the canvas edge and 15 pixels above their line.
                    Canvas.SetLeft(_label, -15);
                    Canvas.SetTop(_label, y - 15);
                }
            }

            // Sub-scale ticks run in 0.5 steps across the rightmost SubScaleWidth pixels. The
            // bounds are whole numbers and 0.5 is exact in binary, so the ikg == maxKg test hits
            // the last tick.
            if (this.View.subScaleCheck.IsChecked == true)
            {
                if (isFatDisp == true)
                {
                    double kg, maxKg;
                    if (numberOfViewItems == 2)
                    {
                        kg = minFatWeight;
                        maxKg = maxFatWeight;
                        wkString = @"(kg)";
                    }
                    else
                    {
                        kg = minFatPer;
                        maxKg = maxFatPer;
                        wkString = @"(%)";
                    }
                    for (double ikg = kg; ikg <= maxKg; ikg += 0.5)
                    {
                        Line _line = new Line();
                        _line.StrokeThickness = LineStrokeThicknessSemiBold;
                        if (numberOfViewItems == 2)
                            _line.Stroke = Brushes.OrangeRed;
                        else
                            _line.Stroke = Brushes.LightPink;
                        _line.StrokeDashArray = doubleCollection;
                        _line.X1 = this.View.graphCanvas.Width - SubScaleWidth;
                        _line.X2 = this.View.graphCanvas.Width;
                        // Uses the same base minimum as the plotted right-axis series, so each
                        // tick lines up with the values it labels.
                        double y = canvasDrawableHeight - (ikg - kg) * rightYDivisionUnit;
                        _line.Y1 = y;
                        _line.Y2 = y;
                        this.View.graphCanvas.Children.Add(_line);

                        Label _label = new Label();
                        _label.Content = ikg.ToString("F1");
                        if (ikg == maxKg)
                            _label.Content += wkString;
                        _label.FontSize = 8;
                        _label.Foreground = Brushes.Gray;
                        this.View.graphCanvas.Children.Add(_label);
                        Canvas.SetRight(_label, -15);
                        Canvas.SetTop(_label, y - 15);
                    }
                }
            }

            // The goal line goes last so it draws over the series and scales. It uses the
            // left-axis minimum and unit, so it sits on the weight axis.
            this.drawTargetWeightLine(numberOfViewItems, canvasDrawableHeight, showMinWeight, leftYDivisionUnitWeight);
        }

        /// <summary>
        /// Passed straight through from the manager.
        /// </summary>
        public double StartWeight {
            get {
                return this._dailyWeightDatas.StartWeight;
            }
        }

        /// <summary>
        /// Markers get thinner outlines than lines but still follow the selected thickness
        /// multiplier.
        /// </summary>
        private Ellipse EllipseFactory(Brush color)
        {
            Ellipse result = new Ellipse();
            int thickWeight = getThicknessWeight();
            result.StrokeThickness = LineStrokeThicknessLight * thickWeight;
            result.Stroke = color;
            result.Fill = color;
            result.Height = MarkerDiameter;
            result.Width = MarkerDiameter;
            return result;
        }

        /// <summary>
        /// Draws one silver vertical line and one month label per shown month, and fills xOffsets
        /// with each month's start x. The first month starts at 0, and each later month starts at
        /// the running total of the earlier months' Date.GetLastDay values times 5. If GetLastDay
        /// gives 31 for the first month, the second starts at 155.
        /// </summary>
        private void DrawVerticalMonthLine(int viewMonth, out Dictionary<string, double> xOffsets)
        {
            xOffsets = new Dictionary<string, double>();

            int[] dateCounts = new int[viewMonth];
            DateTime date = this.TargetDate.AddMonths(-(viewMonth - 1));
            int sumOfDay = 0;
            string viewMonthString = string.Empty;

            for (int i = 0; i < viewMonth; i++)
            {
                // dateCounts[i] is added only on the next pass, so month i's own length moves
                // later months and not itself.
                dateCounts[i] = Date.GetLastDay(date);
                if (i == 0)
                    sumOfDay = 0;
                else
                    sumOfDay += dateCounts[i - 1];
                viewMonthString = date.ToString(@"yyyyMM");
                xOffsets[viewMonthString] = sumOfDay * PointXSpaceUnit;

                Line _line = new Line();
                _line.StrokeThickness = LineStrokeThicknessLight;
                _line.Stroke = Brushes.Silver;
                _line.X1 = xOffsets[viewMonthString];
                _line.Y1 = 0;
                _line.X2 = xOffsets[viewMonthString];
                _line.Y2 = this.View.graphCanvas.Height - 1;
                this.View.graphCanvas.Children.Add(_line);

                Label _label = new Label();
                // The label shows the month number followed by a suffix character, 10 pixels right
                // of the line and 10 pixels above the canvas top.
                _label.Content = date.Month + @"月";
                _label.FontSize = 8;
                _label.Foreground = Brushes.Gray;
                this.View.graphCanvas.Children.Add(_label);
                Canvas.SetLeft(_label, _line.X1 + 10);
                Canvas.SetTop(_label, -10);
                date = date.AddMonths(1);
            }
        }

        /// <summary>
        /// Draws nothing unless the goal check box is checked and a nonzero goal weight is set.
        /// </summary>
        private void drawTargetWeightLine(int viewItem, double canvasDrawableHeight, double minWeight, double divisionLeftYUnit)
        {
            if (this.View.goalWeightCheck.IsChecked == true
                    && Properties.Settings.Default.TargetWeight != 0.0)
            {
                // The multiplier is thinned by integer truncation: 2 and 3 become 1 and 6 becomes
                // 3, so the gold line grows less than the series.
                int thickWeight = getThicknessWeight();
                if (thickWeight != 1)
                    thickWeight = (int)(thickWeight * 0.6);

                Line _line = new Line();
                _line.StrokeThickness = LineStrokeThicknessBold * thickWeight;
                _line.Stroke = Brushes.Gold;
                _line.X1 = 0;
                // Stops at the sub-scale strip so it does not cover the right-hand ticks.
                _line.X2 = this.View.graphCanvas.Width - SubScaleWidth;
                double y = canvasDrawableHeight - (Properties.Settings.Default.TargetWeight - minWeight) * divisionLeftYUnit;
                _line.Y1 = y;
                _line.Y2 = y;
                this.View.graphCanvas.Children.Add(_line);

                Label _label = new Label();
                _label.Content = @"目標体重";
                _label.FontSize = 8;
                _label.Foreground = Brushes.Gold;
                this.View.graphCanvas.Children.Add(_label);
                Canvas.SetLeft(_label, 10);
                Canvas.SetTop(_label, y - 15);
            }
        }

        /// <summary>
        /// Returns the span used as a divisor. When max equals min it returns max, so a single
        /// value of 70 gives 70. A non-positive span, such as all zeros or max below min, gives 1,
        /// so the division never produces infinity.
        /// </summary>
        private double ZeroExclude(double max, double min)
        {
            double result = max - min;
            if (max == min)
                result = max;
            if (result <= 0.0)
                result = 1.0;
            return result;
        }

        /// <summary>
        /// Inclusive at both ends. Plain string comparison works here because yyyyMM strings are
        /// fixed-width digits.
        /// </summary>
        private bool WhereBetweenMonth(string targetYearMonth, string minYearMonth, string maxYearMonth)
        {
            return !(minYearMonth.CompareTo(targetYearMonth) > 0) && !(maxYearMonth.CompareTo(targetYearMonth) < 0);
        }

        /// <summary>
        /// Same yyyyMMdd form as the Date keys searched by GetTargetDateParam and DeleteData.
        /// </summary>
        public string GetTargetDateString()
        {
            return this.TargetDate.ToString(@"yyyyMMdd");
        }

        /// <summary>
        /// ddd adds the abbreviated day name for the current culture.
        /// </summary>
        public string GetTargetDateFormattingString()
        {
            return this.TargetDate.ToString(@"yyyy/MM/dd(ddd)");
        }

    }
}
