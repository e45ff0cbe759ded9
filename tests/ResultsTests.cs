/*
 * Makes result files through real runs and then works the Results tab the way a user would.
 * Several runs are started from factory protocols with changed plates or settings. The tab is then
 * browsed from newest to oldest, scrolled, switched between absorbance calculations, and checked
 * for graphs and a multi-read list. Results are also chosen from the results pad and deleted
 * there. Tab, Shown, Touch and TouchHeader reach the tab's private controls by reflection.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using UIControls;
using Xunit;

namespace Modulus.Tests
{
    public class ResultsTests
    {
        private static Control Tab(UIManager ui)
        {
            return (Control)UiHelper.Field(ui.mainForm, "resultsTabPanel");
        }

        /// <summary>
        /// The result on screen is the result panel's private protocol field; its Prefix is the
        /// name the run was started with.
        /// </summary>
        private static Protocol Shown(UIManager ui)
        {
            return (Protocol)UiHelper.Field(UiHelper.Field(Tab(ui), "resultPanel"), "protocol");
        }

        private static void Touch(UIManager ui, string button)
        {
            UiHelper.Touch((Control)UiHelper.Field(Tab(ui), button));
        }

        private static void TouchHeader(UIManager ui, string button)
        {
            UiHelper.Touch((Control)UiHelper.Field(UiHelper.Field(Tab(ui), "resultsHeader"), button));
        }

        [Fact]
        public void ResultsTabBrowsesShowsAndDeletesResults()
        {
            UIManager ui = RunTests.Ready();
            RunTests.OpenFactory(ui, "Fluorometer Protocol", delegate(Protocol p)
            {
                p.PlateColumns = 24;
                p.PlateRows = 16;
                p.WellMap = "8" + new string('0', 95);
            });
            RunTests.StartRun(ui, "Big", null);
            RunTests.OpenFactory(ui, "Absorbance Protocol", delegate(Protocol p) { p.WellMap = "C00000000000000000000000"; });
            // StartRun returns the result file's path, used below to copy, look for and delete
            // that file.
            string single = RunTests.StartRun(ui, "One", null);
            RunTests.OpenFactory(ui, "Absorbance Protocol", delegate(Protocol p)
            {
                p.WellMap = "FFF000000000000000000000";
                p.SetWavelengthCount(InjectorID.Left, 2);
                p.SetWavelength2(InjectorID.Left, "600");
            });
            string two = RunTests.StartRun(ui, "Two", null);
            UiHelper.Run(delegate { ui.ActivateTab(TabSelector.Tabs.Results); });
            Assert.Equal("Two", Shown(ui).Prefix);                 // the newest result

            // two values a well: scrolled to the last columns, the ratio view still ends at the last column
            PlainButton right = (PlainButton)UiHelper.Field(Tab(ui), "cmdResultColRight");
            // Scrolls right until the button turns inactive, which marks the last columns.
            while (!right.InActive)
                Touch(ui, "cmdResultColRight");
            Touch(ui, "cmdFull");
            Touch(ui, "cmdFull");                                   // full plate and back: the partial view returns to the last columns
            // After two full-plate toggles, the ratio view must still leave the right button
            // inactive.
            Touch(ui, "cmdRatio");
            Assert.True(right.InActive);

            // Next goes to the older result and Prev back to the newer one.
            TouchHeader(ui, "cmdNextResults");
            Assert.Equal("One", Shown(ui).Prefix);
            // The last argument is the number of decimal places compared.
            Assert.Equal(0f, Shown(ui).GetMapValueRead(0, 0), 2);   // OD
            // Each touch moves the calculation on: from OD to PercentT, where this well reads 100,
            // then to PercentA, where it reads 0.
            Touch(ui, "cmdAbsCalc");
            Assert.Equal(AbsCalc.PercentT, Shown(ui).AbsCalcMethod);
            Assert.Equal(100f, Shown(ui).GetMapValueRead(0, 0), 1);
            Touch(ui, "cmdAbsCalc");
            Assert.Equal(AbsCalc.PercentA, Shown(ui).AbsCalcMethod);
            Assert.Equal(0f, Shown(ui).GetMapValueRead(0, 0), 1);
            TouchHeader(ui, "cmdPrevResults");
            Assert.Equal("Two", Shown(ui).Prefix);

            // 384 wells scrolled to the last rows, then a 96-well result starts at row A
            TouchHeader(ui, "cmdNextResults");
            TouchHeader(ui, "cmdNextResults");
            Assert.Equal("Big", Shown(ui).Prefix);
            PlainButton down = (PlainButton)UiHelper.Field(Tab(ui), "cmdResultRowDown");
            while (!down.InActive)
                Touch(ui, "cmdResultRowDown");
            Touch(ui, "cmdFull");
            Touch(ui, "cmdFull");
            TouchHeader(ui, "cmdPrevResults");
            Assert.Equal("One", Shown(ui).Prefix);
            // firstRow, the panel's private scroll position, is back at 0 for the smaller plate.
            Assert.Equal(0, (int)UiHelper.Field(UiHelper.Field(Tab(ui), "resultPanel"), "firstRow"));

            // a kinetic result draws a graph in each well
            RunTests.OpenFactory(ui, "Luminescence Protocol", delegate(Protocol p)
            {
                p.WellMap = "C00000000000000000000000";
                p.Kinetics = true;
                p.KineticCount = 5;
            });
            // The PMT starts deactivated, as ProgramTests checks, so it is activated before this
            // luminescence run.
            RunTests.ActivatePMT(ui);
            RunTests.StartRun(ui, "Kin", null);
            // Refresh paints the tab at once, which builds the graphs read next.
            UiHelper.Run(delegate { ui.ActivateTab(TabSelector.Tabs.Results); Tab(ui).Refresh(); });
            ArrayList graphs = (ArrayList)UiHelper.Field(UiHelper.Field(Tab(ui), "resultPanel"), "graphs");
            Assert.NotEmpty(graphs);
            // Counts the pixels that exactly match Color.Blue in the last graph's bitmap.
            Bitmap graph = (Bitmap)UiHelper.Field(graphs[graphs.Count - 1], "image");
            int drawn = 0;
            for (int x = 0; x < graph.Width; x++)
                for (int y = 0; y < graph.Height; y++)
                    if (graph.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb())
                        drawn++;
            Assert.True(drawn >= 5);                                // a point for each of the 5 readings
            UiHelper.Run(delegate { Tab(ui).Refresh(); });
            Assert.Equal(2, graphs.Count);                          // one graph a well, however often it paints

            // a result read several times a well lists the readings of the touched well
            RunTests.OpenFactory(ui, "Luminescence Protocol", delegate(Protocol p)
            {
                p.WellMap = "C0000000";
                p.PlateColumns = 6;
                p.PlateRows = 4;
                p.MultiReadsPerWell = true;
            });
            RunTests.StartRun(ui, "Scan", null);
            UiHelper.Run(delegate { ui.ActivateTab(TabSelector.Tabs.Results); });
            Control panel = (Control)UiHelper.Field(Tab(ui), "resultPanel");
            // A touch 30 pixels in from the panel's corner selects a well and opens the private
            // scannedValuesForm.
            UiHelper.Touch(panel, 30, 30);
            Form scanned = (Form)UiHelper.Field(panel, "scannedValuesForm");
            Assert.True(scanned.Visible);
            // The list box is the form's first control; it lists the 5 readings of the touched
            // well.
            Assert.Equal(5, ((ListBox)scanned.Controls[0]).Items.Count);
            UiHelper.Run(delegate { scanned.Hide(); });

            // a result chosen from the list, where a newer result's name begins with its name
            string later = Path.Combine(Path.GetDirectoryName(single), Path.GetFileNameWithoutExtension(single) + " b.csv");
            File.WriteAllText(later, File.ReadAllText(two));
            ResultsFilePad pad = ui.ResultsFilePad;
            TouchHeader(ui, "cmdListResults");
            // Choosing the older name must open One, not the file whose name merely begins with
            // it.
            UiHelper.Run(delegate { pad.ShowCurrentFile(Path.GetFileNameWithoutExtension(single)); });
            // The unlabelled button on the pad's skin panel opens the chosen file.
            UiHelper.Touch(UiHelper.Find<PlainButton>((Control)UiHelper.Run(delegate { return UiHelper.Call(pad, "get_SkinPanel"); }), ""));
            Assert.Equal("One", Shown(ui).Prefix);
            File.Delete(later);

            // delete a result from the pad
            TouchHeader(ui, "cmdListResults");
            Assert.True(pad.Visible);
            UiHelper.Run(delegate { pad.ShowCurrentFile(Path.GetFileNameWithoutExtension(single)); });
            UiHelper.Touch((Control)UiHelper.Field(pad, "cmdDelete"));
            // After OK in the confirmation dialog, the One result file is gone.
            UiHelper.Touch(UiHelper.Find<PlainButton>((Control)UiHelper.Field(pad, "confirmDlg"), "OK"));
            Assert.False(File.Exists(single));
            // Closed on the UI thread, so the pad does not stay open for later tests.
            UiHelper.Run(delegate { pad.Close(); });
        }
    }
}
