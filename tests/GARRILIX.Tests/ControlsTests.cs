/*
 * Tests for the TimePickerEx, BusyIndicator and GridEntryForm controls. Each test builds a
 * control, finds its parts with TestDevice.Descendants, and drives it by setting properties or
 * tapping parts. It then asserts on the parts a person would see and on the data the control is
 * bound to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor.Controls;
using GARRILIX.Models;
using GARRILIX.Platform;
using Prism.Commands;
using Xamarin.Forms;
using Xunit;

namespace GARRILIX.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. A new App is
        /// made only when Application.Current is not already one, so an App left by an earlier test
        /// is reused.
        /// </summary>
        public ControlsTests()
        {
            // The controls take their styles from the application's resources.
            HostPlatform.Init();
            if (!(Application.Current is App)) new App();
        }

        [Fact]
        public void TimePickerShowsItsTimeAndIgnoresChangesWhileDisabled()
        {
            var control = new TimePickerEx();
            var label = TestDevice.Descendants(control).OfType<LabelEx>().Single();
            var picker = TestDevice.Descendants(control).OfType<TimePicker>().Single();
            // With no time set, the label shows six dashes.
            Assert.Equal("------", label.Text);

            // 13:05 is shown in 12-hour form as 1:05 PM and passed on to the inner picker.
            control.TimeValue = new TimeSpan(13, 5, 0);
            Assert.Equal("1:05 PM", label.Text);
            Assert.Equal(new TimeSpan(13, 5, 0), picker.Time);

            // Tapping the label swaps it for the picker. A time chosen there flows back into
            // TimeValue and the label, so 00:45 reads as 12:45 AM.
            TestDevice.Tap(label);
            Assert.True(picker.IsVisible);
            Assert.False(label.IsVisible);
            picker.Time = new TimeSpan(0, 45, 0);
            Assert.Equal(new TimeSpan(0, 45, 0), control.TimeValue);
            Assert.Equal("12:45 AM", label.Text);
            picker.Unfocus();

            // TimeSpan.MinValue brings the dashes back. Once the control is disabled, a new
            // TimeValue is not kept and the value stays MinValue.
            control.TimeValue = TimeSpan.MinValue;
            Assert.Equal("------", label.Text);
            control.IsEnabled = false;
            control.TimeValue = new TimeSpan(8, 0, 0);
            Assert.Equal(TimeSpan.MinValue, control.TimeValue);
        }

        [Fact]
        public void BusyIndicatorShowsWhileBusy()
        {
            var indicator = new BusyIndicator { BusyText = "Loading" };
            // The parts are collected once, so the later checks read the same label, spinner and
            // frame that existed before IsBusy changed.
            var parts = TestDevice.Descendants(indicator).ToList();
            Assert.False(indicator.IsVisible);
            Assert.Equal("Loading", parts.OfType<Label>().Single().Text);

            // When busy, the indicator shows, the spinner runs and the frame has a corner radius
            // of 12. When not busy, the label is hidden.
            indicator.IsBusy = true;
            Assert.True(indicator.IsVisible);
            Assert.True(parts.OfType<ActivityIndicator>().Single().IsRunning);
            Assert.Equal(12f, parts.OfType<FrameEx>().Single().CornerRadius);
            indicator.IsBusy = false;
            Assert.False(parts.OfType<Label>().Single().IsVisible);
        }

        /// <summary>
        /// Columns shared by both GridEntryForm tests: a label for CatalogItem, a decimal editor
        /// for Qty flagged ApplyToAll, and a delete action with an auto width.
        /// </summary>
        static readonly List<GridEntryColumn> Columns = new List<GridEntryColumn>
        {
            new GridEntryColumn { HeaderText = "Item", PropertyName = "CatalogItem", Type = GridEntryColumnType.Label, Width = GridLength.Star },
            new GridEntryColumn { HeaderText = "Qty", PropertyName = "Qty", Type = GridEntryColumnType.DecimalEdit | GridEntryColumnType.ApplyToAll, Width = GridLength.Star },
            new GridEntryColumn { HeaderText = "", PropertyName = "", Type = GridEntryColumnType.ActionDelete, Width = GridLength.Auto },
        };

        /// <summary>
        /// Returns the children of type T in the form's single Grid. Tests call it again after each
        /// change because the rows are expected to be rebuilt.
        /// </summary>
        static List<T> Cells<T>(GridEntryForm form) => TestDevice.Descendants(form).OfType<Grid>().Single().Children.OfType<T>().ToList();

        [Fact]
        public void GridEntryFormRebuildsItsRowsFromTheItems()
        {
            var items = new ObservableCollection<JrSxMaterial> { new JrSxMaterial { CatalogItem = "Rock Salt" }, new JrSxMaterial { CatalogItem = "Ice Melt" } };
            var form = new GridEntryForm { GridEntryColumnDefinitions = Columns, ItemsSource = items, IsRevealed = true };
            Assert.True(form.IsVisible);
            // Labels that are not LabelEx are the three header texts followed by each row's
            // CatalogItem. LabelEx parts serve as buttons and are left out.
            Assert.Equal(new[] { "Item", "Qty", "", "Rock Salt", "Ice Melt" }, Cells<Label>(form).Where(l => !(l is LabelEx)).Select(l => l.Text));
            // There is one Qty entry per row plus one more. The extra entry is the last one, which
            // the ApplyToAll check types into.
            Assert.Equal(3, Cells<Entry>(form).Count);

            // Valid text is parsed into that row's Qty. Text that is not a decimal, such as 1.5x,
            // turns the entry red.
            Cells<Entry>(form)[0].Text = "1.5";
            Assert.Equal(1.5M, items[0].Qty);
            Assert.All(Cells<Entry>(form), entry => Assert.Same(Keyboard.Numeric, entry.Keyboard));
            Cells<Entry>(form)[0].Text = "1.5x";
            Assert.Equal(Color.Red, Cells<Entry>(form)[0].TextColor);

            // Adding an item adds a row, giving four entries. Typing 2 into the last entry sets
            // Qty on every item and shows it in each row's entry.
            items.Add(new JrSxMaterial { CatalogItem = "Sand" });
            Assert.Equal(4, Cells<Entry>(form).Count);
            Cells<Entry>(form).Last().Text = "2";
            Assert.All(items, item => Assert.Equal(2M, item.Qty));
            Assert.Equal("2", Cells<Entry>(form)[1].Text);

            // Disabling the form disables every entry. Clearing the items removes every entry,
            // including the extra one.
            form.IsEnabled = false;
            Assert.All(Cells<Entry>(form), entry => Assert.False(entry.IsEnabled));
            items.Clear();
            Assert.Empty(Cells<Entry>(form));
        }

        [Fact]
        public void GridEntryFormHandsDeleteAndHeaderTapsToItsCommands()
        {
            var items = new ObservableCollection<JrSxMaterial> { new JrSxMaterial { CatalogItem = "Rock Salt" }, new JrSxMaterial { CatalogItem = "Ice Melt" } };
            string header = null, completed = null;
            // CanExecute refuses Ice Melt, so tapping its delete button leaves both items. Rock
            // Salt can be removed.
            var form = new GridEntryForm
            {
                GridEntryColumnDefinitions = Columns,
                ItemsSource = items,
                FormHeaderText = "Material @ Tap to Select Facility",
                ItemDeletedCommand = new DelegateCommand<JrSxMaterial>(item => items.Remove(item), item => item.CatalogItem != "Ice Melt"),
                HeaderTappedCommand = new Command<string>(text => header = text),
            };
            // A binding with path "." and the command as its source gives the command itself as
            // the value. The form therefore has to take it through CompletionCommandProperty.
            form.SetBinding(GridEntryForm.CompletionCommandProperty, new Binding(".", source: new Command<string>(text => completed = text)));
            // The button list is taken once, before any row is deleted.
            var buttons = TestDevice.Descendants(form).OfType<LabelEx>().ToList();

            TestDevice.Tap(buttons.Single(b => b.CommandParameter == items[1]));
            Assert.Equal(2, items.Count);
            TestDevice.Tap(buttons.Single(b => b.CommandParameter == items[0]));
            Assert.Equal("Ice Melt", items.Single().CatalogItem);
            // Take(1) with Single asserts that at least one entry is left after the delete.
            Assert.Single(Cells<Entry>(form).Take(1));

            // The whole header text is passed as the parameter of HeaderTappedCommand.
            TestDevice.Tap(buttons.First(b => b.Text == "Material @ Tap to Select Facility"));
            Assert.Equal("Material @ Tap to Select Facility", header);

            form.IsRevealed = true;
            var ok = buttons.Single(b => b.Text == "\uF00C");
            Assert.True(ok.IsVisible && ((View)ok.Parent).IsVisible);
            TestDevice.Tap(ok);
            Assert.Equal("OK", completed);
            Assert.False(form.IsVisible);
        }
    }
}
