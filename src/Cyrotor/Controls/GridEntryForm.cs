/*
 * Shows a full-screen overlay that hides or shows itself with IsRevealed and lays out a grid of
 * items, one row for each item of ItemsSource, with columns built from GridEntryColumnDefinitions.
 * Setting either property, or changing an observable ItemsSource, copies the items into
 * EntriesList and rebuilds the whole grid in CreateFormGrid, so no cell survives a change. Cells
 * bind straight to item properties by the column's PropertyName. An optional last row holds
 * numeric entries whose typed value DataEdit_TextChanged writes into every item through
 * ISetPropertyValue. Delete, header tap and OK do no work of their own: each hands off to a bound
 * command, and the caller must update ItemsSource to see the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Cyrotor.Behaviors;
using Cyrotor.Interfaces;
using Xamarin.Forms;

namespace Cyrotor.Controls
{
	public class GridEntryForm : ContentView
	{
        /// <summary>
        /// Working copy of ItemsSource that the grid is built from, kept in step by
        /// OnPropertyChanged and CollectionChanged.
        /// </summary>
        ObservableCollection<ISetPropertyValue> EntriesList { get; set; } = new ObservableCollection<ISetPropertyValue>();
        /// <summary>
        /// Entries of the apply-to-all row; these are the only ones subscribed to
        /// DataEdit_TextChanged, so cleanup must unsubscribe them before a rebuild.
        /// </summary>
        List<Entry> _listApplyAllDataEntryControls = new List<Entry>();
        /// <summary>
        /// Entries bound to row items, tracked so IsEnabled can reach them and their behaviors can
        /// be cleared on rebuild.
        /// </summary>
        List<Entry> _listGridDataEntryControls = new List<Entry>();

        private StackLayout _slForm;
        private LabelEx _headerLabel;
        private Grid _gridForm;
        private StackLayout _slCompletionBtns;
        private LabelEx _okButton;
        private LabelEx _cancelButton;

        /// <summary>
        /// Starts hidden with no content: nothing is shown until a rebuild runs and IsRevealed is
        /// set.
        /// </summary>
        public GridEntryForm()
		{
            EntriesList = new ObservableCollection<ISetPropertyValue>();

            // Proportional bounds with AbsoluteLayoutFlags.All make the overlay fill its
            // AbsoluteLayout parent whatever the parent's size.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
            this.Padding = new Thickness(2, 2, 2, 2);
            this.HorizontalOptions = LayoutOptions.End;
            this.BackgroundColor = Color.FromHex("#80000000");

            CreateForm();
		}

        /// <summary>
        /// Builds the parts that outlive every rebuild: the white panel, the header and the
        /// OK/cancel row. CreateFormGrid adds them to the panel, so they stay off screen until the
        /// first rebuild.
        /// </summary>
        private void CreateForm()
        {
            _slForm = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = 4,
                Spacing = 8,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            _headerLabel = new LabelEx()
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelSubtitleSmallStyle"],
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "...",
                Command = new Command(HeaderTapped),
            };

            // Both buttons start hidden and appear only once a CompletionCommand is set.
            _okButton = new LabelEx() { Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelImageLargeStyle"], Text = "\uF00C", Command = new Command(OkTapped),IsVisible = false };
            _cancelButton = new LabelEx() { Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelImageLargeStyle"], Text = "\uF00D", Command = new Command(CancelTapped),IsVisible = false };

            _slCompletionBtns = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = 4,
                Spacing = 48,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            _slCompletionBtns.Children.Add(_okButton);
            _slCompletionBtns.Children.Add(_cancelButton);
            _slCompletionBtns.IsVisible = false;

            this.IsVisible = false;
        }

        /// <summary>
        /// Hides the overlay before running the command, so the command runs with the form already
        /// closed; its argument is always the string "OK".
        /// </summary>
        private void OkTapped()
        {
            this.IsRevealed = false;
            CompletionCommand?.Execute("OK");
        }

        /// <summary>
        /// Cancel only hides the form and runs no command, so the caller gets no report of a
        /// cancel.
        /// </summary>
        private void CancelTapped()
        {
            this.IsRevealed = false;
        }

        public static readonly BindableProperty FormHeaderTextProperty = BindableProperty.Create(
            propertyName: "FormHeaderText",
            returnType: typeof(string),
            declaringType: typeof(GridEntryForm),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnFormHeaderTextPropertyChanged);

        public string FormHeaderText
        {
            get { return (string)GetValue(FormHeaderTextProperty); }
            set { SetValue(FormHeaderTextProperty, value); }
        }

        /// <summary>
        /// Puts the new text on the header label, which is the only place the text is shown.
        /// </summary>
        static void OnFormHeaderTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (GridEntryForm)bindable;
            control._headerLabel.Text = control.FormHeaderText;
        }

        public static readonly BindableProperty FormHeaderTextColorProperty = BindableProperty.Create(
            propertyName: "FormHeaderTextColor",
            returnType: typeof(Color),
            declaringType: typeof(GridEntryForm),
            defaultValue: default(Color),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnFormHeaderTextColorPropertyChanged);

        public Color FormHeaderTextColor
        {
            get { return (Color)GetValue(FormHeaderTextColorProperty); }
            set { SetValue(FormHeaderTextColorProperty, value); }
        }

        /// <summary>
        /// Gives the header label the new color.
        /// </summary>
        static void OnFormHeaderTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (GridEntryForm)bindable;
            control._headerLabel.TextColor = control.FormHeaderTextColor;
        }

        public static readonly BindableProperty HeaderTappedCommandProperty = BindableProperty.Create(
            propertyName: "HeaderTappedCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(GridEntryForm),
            defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        public ICommand HeaderTappedCommand
        {
            get { return GetValue(HeaderTappedCommandProperty) as ICommand; }
            set { SetValue(HeaderTappedCommandProperty, value); }
        }

        /// <summary>
        /// Sends the header label's current text as the command argument. That text is whatever
        /// FormHeaderText last set, or the "..." placeholder.
        /// </summary>
        private void HeaderTapped()
        {
            HeaderTappedCommand?.Execute(_headerLabel.Text);
        }

        /// <summary>
        /// Each element must be a GridEntryColumn, because the rebuild loops cast every element and
        /// any other type throws. Only assigning a new list triggers a rebuild; changing the
        /// current list in place does not.
        /// </summary>
        public static BindableProperty GridEntryColumnDefinitionsProperty = BindableProperty.Create(propertyName: "GridEntryColumnDefinitions",
                                                             returnType: typeof(IList),
                                                             declaringType: typeof(GridEntryForm),
                                                             defaultValue: null,
                                                             defaultBindingMode: BindingMode.TwoWay);

        public IList GridEntryColumnDefinitions
        {
            get { return (IList)GetValue(GridEntryColumnDefinitionsProperty); }
            set { SetValue(GridEntryColumnDefinitionsProperty, value); }
        }

        /// <summary>
        /// Each item must implement ISetPropertyValue. The full copy in OnPropertyChanged casts,
        /// and another type throws there.
        /// </summary>
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(propertyName: "ItemsSource",
                                                             returnType: typeof(IEnumerable),
                                                             declaringType: typeof(GridEntryForm),
                                                             defaultValue: null,
                                                             defaultBindingMode: BindingMode.OneWay,
                                                             propertyChanged: OnItemsSourcePropertyChanged);
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly BindableProperty ItemDeletedCommandProperty = BindableProperty.Create(
            propertyName: "ItemDeletedCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(GridEntryForm),
            defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        public ICommand ItemDeletedCommand
        {
            get { return GetValue(ItemDeletedCommandProperty) as ICommand; }
            set { SetValue(ItemDeletedCommandProperty, value); }
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so the
        /// form never listens to a source it no longer shows. The copy and rebuild are done
        /// separately, in OnPropertyChanged.
        /// </summary>
        static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (GridEntryForm)bindable;

            if (oldValue is INotifyCollectionChanged oldValueCollection)
            {
                oldValueCollection.CollectionChanged -= control.CollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newValueCollection)
            {
                newValueCollection.CollectionChanged += control.CollectionChanged;
            }
        }

        /// <summary>
        /// Patches EntriesList from the change event and then rebuilds everything. Added items
        /// always go on the end, whatever their index. A Move lists the item in both NewItems and
        /// OldItems, so it is appended and its earlier copy removed, which leaves it last. A Reset
        /// empties the form and does not re-read the source.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                EntriesList.Clear();
            }
            else
            {
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        // The "as" cast adds null for an item that does not implement
                        // ISetPropertyValue.
                        EntriesList.Add(item as ISetPropertyValue);
                    }
                }

                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                    {
                        EntriesList.Remove(item as ISetPropertyValue);
                    }
                }
            }

            CreateFormGrid();
        }

        public static readonly BindableProperty IsRevealedProperty = BindableProperty.Create(
                                                             propertyName: "IsRevealed",
                                                             returnType: typeof(bool),
                                                             declaringType: typeof(GridEntryForm),
                                                             defaultValue: false,
                                                             defaultBindingMode: BindingMode.OneWay);

        public bool IsRevealed
        {
            get { return (bool)GetValue(IsRevealedProperty); }
            set { SetValue(IsRevealedProperty, value); }
        }

        public static readonly BindableProperty CompletionCommandProperty = BindableProperty.Create(
            propertyName: "CompletionCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(GridEntryForm),
            defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnCompletionCommandPropertyChanged);

        public ICommand CompletionCommand
        {
            get { return GetValue(CompletionCommandProperty) as ICommand; }
            set { SetValue(CompletionCommandProperty, value); }
        }

        /// <summary>
        /// The OK and cancel buttons appear once a command is set, by this setter or by a binding.
        /// </summary>
        static void OnCompletionCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (GridEntryForm)bindable;
            // _slCompletionBtns is null only before CreateForm has run.
            if (control.CompletionCommand != null && control._slCompletionBtns != null)
            {
                control._slCompletionBtns.IsVisible = true;
                control._cancelButton.IsVisible = true;
                control._okButton.IsVisible = true;
            }
        }

        /// <summary>
        /// Central hub for reacting to property changes: visibility, enabling, and rebuilds when
        /// the items or the column definitions change.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IsRevealedProperty.PropertyName)
            {
                this.IsVisible = IsRevealed;
            }
            else if(propertyName == IsEnabledProperty.PropertyName)
            {
                // Enabling reaches only the Entry cells. Labels and delete buttons stay active
                // while the form is disabled.
                foreach (Entry entry in _listApplyAllDataEntryControls)
                {
                    entry.IsEnabled = this.IsEnabled;
                }

                foreach (Entry entry in _listGridDataEntryControls)
                {
                    entry.IsEnabled = this.IsEnabled;
                }
            }
            else if (propertyName == ItemsSourceProperty.PropertyName)
            {
                // A new ItemsSource replaces the working copy completely. A null source leaves it
                // empty, which still gives a header-only grid.
                EntriesList.Clear();
                if (ItemsSource != null)
                {
                    foreach (ISetPropertyValue item in ItemsSource)
                    {
                        EntriesList.Add(item);
                    }
                }

                CreateFormGrid();
            }
            else if (propertyName == GridEntryColumnDefinitionsProperty.PropertyName)
            {
                CreateFormGrid();
            }
        }

        /// <summary>
        /// Detaches the entries of the current grid so that old controls no longer react once a new
        /// grid replaces them. Grid entries were never subscribed to TextChanged, so only their
        /// behaviors are cleared.
        /// </summary>
        public void CleanupDataEntryControls()
        {
            foreach (var entry in _listApplyAllDataEntryControls)
            {
                entry.TextChanged -= DataEdit_TextChanged;
                entry.Behaviors.Clear();
            }

            foreach (var entry in _listGridDataEntryControls)
            {
                entry.Behaviors.Clear();
            }

            _listApplyAllDataEntryControls.Clear();
            _listGridDataEntryControls.Clear();

        }

        /// <summary>
        /// Rebuilds the panel from scratch. Row 0 holds the column headers, rows 1 to n hold one
        /// item each, and an optional last row holds the apply-to-all entries. Header, grid and
        /// buttons are then added back to the panel in that order.
        /// </summary>
        private void CreateFormGrid()
        {
            CleanupDataEntryControls();
            // The panel is cleared before the null check, so with no column definitions the form
            // shows an empty panel with no header or buttons.
            _slForm.Children.Clear();
            if(GridEntryColumnDefinitions == null || EntriesList == null)
            {
                return;
            }

            _gridForm = new Grid()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            //Grid Header Definition
            foreach (GridEntryColumn columnDef in GridEntryColumnDefinitions)
            {
                // Column widths come only from the definitions, so the list order fixes the column
                // order for both the header and the cells.
                _gridForm.ColumnDefinitions.Add(new ColumnDefinition() { Width = columnDef.Width });
            }

            int rowIdx = 0;
            _gridForm.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            //Add the Header
            int colIdx = 0;
            foreach (GridEntryColumn columnDef in GridEntryColumnDefinitions)
             {
                 var lbl = new Label() { BackgroundColor = ApplicationGlobal._baseColor, Text = columnDef.HeaderText };
                 _gridForm.Children.Add(lbl, colIdx++, rowIdx);
             }

            rowIdx++;

            //Add the EntriesList

            bool applyToAllVisible = false;

            // Rows alternate color by grid row: the first item is row 1, which is odd, so it gets
            // _bgColor; the second is row 2 and gets _bgColorAlt.
            foreach (ISetPropertyValue item in EntriesList)
            {
                Color cellColor;
                if (rowIdx % 2 == 0)
                {
                    cellColor = ApplicationGlobal._bgColorAlt;
                }
                else
                {
                    cellColor = ApplicationGlobal._bgColor;
                }
                colIdx = 0;

                _gridForm.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                //Alt color so add a background
                var backgroundBV = new BoxView() { Color = cellColor };
                // The BoxView spans every column and is added before the cells, so it sits behind
                // them and colors the whole row, gaps included.
                Grid.SetColumnSpan(backgroundBV, GridEntryColumnDefinitions.Count);
                _gridForm.Children.Add(backgroundBV, colIdx, rowIdx);

                foreach (GridEntryColumn columnDef in GridEntryColumnDefinitions)
                {
                    // Label and ActionDelete are matched by exact equality, while the edit kinds
                    // are tested with HasFlag, so an edit type can carry the ApplyToAll flag as
                    // well.
                    if (columnDef.Type == GridEntryColumnType.Label)
                    {
                        var lbl = new Label() { VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = cellColor };
                        // The binding path is set before the context, so the label resolves the
                        // item's property once BindingContext is assigned.
                        lbl.SetBinding(Label.TextProperty, columnDef.PropertyName);
                        lbl.BindingContext = item;
                        _gridForm.Children.Add(lbl, colIdx, rowIdx);
                    }
                    else if (columnDef.Type == GridEntryColumnType.ActionDelete)
                    {
                        // The row's item travels as the command parameter, so DeleteItemCommand
                        // receives the exact object to remove.
                        var deleteBtn = new LabelEx()
                        {
                            Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelImageStyle"],
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            TextColor = Color.Red,
                            Command = new Command(DeleteItemCommand),
                            CommandParameter = item,
                            Text = "\uF00D"
                        };
                        deleteBtn.BindingContext = item;
                        _gridForm.Children.Add(deleteBtn, colIdx, rowIdx);
                    }
                    else if (columnDef.Type.HasFlag(GridEntryColumnType.IntegerEdit) ||
                             columnDef.Type.HasFlag(GridEntryColumnType.DecimalEdit) ||
                             columnDef.Type.HasFlag(GridEntryColumnType.TextEdit))
                    {
                        // Text binding uses the Entry's default mode, so edits in a cell write
                        // back to the item's property by name.
                        var entry = new Entry
                        {
                            BackgroundColor = cellColor,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                        };
                        if (columnDef.Type.HasFlag(GridEntryColumnType.IntegerEdit) || columnDef.Type.HasFlag(GridEntryColumnType.DecimalEdit))
                        {
                            entry.Keyboard = Keyboard.Numeric;
                            entry.Behaviors.Add(new NumericValidationBehavior());
                        }
                        entry.SetBinding(Entry.TextProperty, columnDef.PropertyName);
                         
                        entry.BindingContext = item;
                        _gridForm.Children.Add(entry, colIdx, rowIdx);
                        entry.IsEnabled = this.IsEnabled;

                        _listGridDataEntryControls.Add(entry);

                        // The apply-to-all row is shown only when at least one row exists; with an
                        // empty EntriesList this line is never reached.
                        if(columnDef.Type.HasFlag(GridEntryColumnType.ApplyToAll))
                        {
                            applyToAllVisible = true;
                        }
                    }


                    // colIdx advances for every column, matched or not, so an unknown type leaves
                    // an empty cell and the columns stay aligned with the headers.
                    colIdx++;
                }
                rowIdx++;
            }

            //Apply to all
            if (applyToAllVisible)
            {
                // rowIdx now points one past the last item row, so for 3 items the apply-to-all
                // entries go in row 4.
                _gridForm.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                colIdx = 0;
                foreach (GridEntryColumn columnDef in GridEntryColumnDefinitions)
                {
                    // Columns without the flag get no cell here, yet colIdx still moves on to keep
                    // alignment.
                    if (!columnDef.Type.HasFlag(GridEntryColumnType.ApplyToAll))
                    {
                        colIdx++;
                        continue;
                    }

                    // Only numeric columns get an apply-to-all entry; a TextEdit column flagged
                    // ApplyToAll leaves its cell empty.
                    if (columnDef.Type.HasFlag(GridEntryColumnType.IntegerEdit) ||
                        columnDef.Type.HasFlag(GridEntryColumnType.DecimalEdit))
                    {
                        var entry = new Entry();
                        _gridForm.Children.Add(entry, colIdx, rowIdx);
                        // The column index is stored as text in ClassId, because
                        // DataEdit_TextChanged needs it to find the matching definition.
                        entry.ClassId = colIdx.ToString();
                        entry.Keyboard = Keyboard.Numeric;
                        entry.TextChanged += DataEdit_TextChanged;
                        entry.Behaviors.Add(new NumericValidationBehavior());
                        entry.IsEnabled = this.IsEnabled;
                        _listApplyAllDataEntryControls.Add(entry);
                    }

                    colIdx++;
                }
            }
            _slForm.Children.Add(_headerLabel);
            _slForm.Children.Add(_gridForm);
            _slForm.Children.Add(_slCompletionBtns);
            this.Content = _slForm;
        }

        /// <summary>
        /// Does not remove anything itself. The bound command is expected to remove the item from
        /// ItemsSource, and an observable source then triggers CollectionChanged and a rebuild.
        /// </summary>
        private void DeleteItemCommand(object item)
        {
            if (ItemDeletedCommand != null && ItemDeletedCommand.CanExecute(item))
            {
                ItemDeletedCommand.Execute(item);
            }
        }

        /// <summary>
        /// Runs on every keystroke in an apply-to-all entry. For example, typing "12" into an
        /// IntegerEdit column first writes 1 and then 12 to every item. Text that does not parse,
        /// such as an empty box or "-", writes nothing.
        /// </summary>
        private void DataEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;

            if(int.TryParse(entry.ClassId, out int colIdx))
            {
                // The index comes from ClassId and is looked up in the current definitions, so it
                // matches only while those are the ones the entry was built from.
                GridEntryColumn columnDef = GridEntryColumnDefinitions[colIdx] as GridEntryColumn;
                object newValue = null;

                if(columnDef.Type.HasFlag(GridEntryColumnType.IntegerEdit) && int.TryParse(entry.Text,out int newValueInt))
                {
                    newValue = newValueInt;

                }

                // When both numeric flags are set and the text parses as both, the double wins
                // because this check runs second; "3" is written as 3.0. Parsing uses the current
                // culture's number format.
                if (columnDef.Type.HasFlag(GridEntryColumnType.DecimalEdit) && double.TryParse(entry.Text, out double newValueDouble))
                {
                    newValue = newValueDouble;
                }

                if(newValue != null)
                {
                    foreach (var item in EntriesList)
                    {
                        // Each item decides through SetPropertyValue how the value reaches its
                        // property. Grid cells show the new value only if the item reports the
                        // property change to its bindings.
                        item.SetPropertyValue(columnDef.PropertyName, newValue);
                    }
                }
                


            }
        }
    }
}
