/*
 * Records timed sequences of stream packs and keeps a list of them, one of which can be chosen as
 * the content of a single outgoing pack. Record(true) starts a sequence from an initial set of
 * packs, each Tick appends packs with the milliseconds since the previous Tick, and Record(false)
 * closes the sequence and adds it to the list. The same list backs an Eto grid window, where
 * checkbox edits and double-clicks choose or remove the output sequence. It also backs the cache
 * read and write methods, which store it as MessagePack bytes, and the Update event tells
 * subscribers about changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using CalleVik.Save;
using System.Diagnostics;

using Eto.Drawing;
using Eto.Forms;

namespace CalleVik.Stream.Util
{
    public class Sequencer
    {
        /// <summary>
        /// Outgoing pack whose Create list holds the one sequence chosen for output, or is null
        /// when none is chosen. It is built once by CreateOutputPack.
        /// </summary>
        public StreamPack streamPackSequence;
        /// <summary>
        /// The sequence being recorded, or the last one recorded. Record(false), Tick and StepCount
        /// all read it.
        /// </summary>
        StreamSequence streamSequence;

        bool recording = false;
        public bool Recording
        {
            get { return recording; }
            private set { recording = value; }
        }
        readonly string owner = Utils.CreateOwner();

        /// <summary>
        /// Measures the gap between recorded steps. It is restarted when recording starts and on
        /// each Tick while recording.
        /// </summary>
        Stopwatch sw = new Stopwatch();

        Form sequenceForm;
        GridView gridView;

        Label label;
        /// <summary>
        /// Serves as the grid's DataStore and as the source for serialization, so window edits and
        /// cache loads act on the same items.
        /// </summary>
        FilterCollection<SequenceItem> sequenceItems = new FilterCollection<SequenceItem>();
        public event EventHandler Update;
        public Sequencer()
        {
            
        }
        /// <summary>
        /// Only the first call clones its argument. Later calls keep the existing pack, so its
        /// owner, action and type stay fixed for the life of the sequencer.
        /// </summary>
        private void CreateOutputPack(StreamPack streamPack)
        {
            if (streamPackSequence == null)
            {
                streamPackSequence = streamPack.Clone();
                streamPackSequence.Owner = owner;
                streamPackSequence.Action = (int)ActionFlag.PLAY;
                streamPackSequence.Type = 18;
            }
        }
        public enum ActionFlag
        {
            PLAY,
            REPLAY,
            REVERSE,
            RETURN,
            CLEAR
        }
        /// <summary>
        /// Starting needs a non-empty list, because its first pack seeds the output pack. Stopping
        /// needs a recording started earlier, because it appends to streamSequence.
        /// </summary>
        public void Record(bool record, List<StreamPack> saveStreamPack)
        {
            if (record)
            {
                CreateOutputPack(saveStreamPack[0]);
                Recording = true;

                streamSequence = new StreamSequence();
                // The title is the current local time, formatted with the pattern that g.dc.bow()
                // returns.
                streamSequence.Title = DateTime.Now.ToString(g.dc.bow());
                streamSequence.RealTime = new List<int>();
                streamSequence.Step = new List<StreamPack>();
                // Every initial pack gets a delay of zero, so they all sit at the start. With
                // three packs, RealTime begins as 0, 0, 0.
                foreach (StreamPack content in saveStreamPack)
                {
                    streamSequence.RealTime.Add(0);
                    streamSequence.Step.Add(content);
                }
                // The output pack points at the sequence while it is still growing, so steps added
                // later can be reached through it.
                streamPackSequence.Create = new List<IStream> { streamSequence };
                sw.Restart();
            }
            else
            {
                Recording = false;
                // Counts the milliseconds since the stopwatch was last restarted, which is the
                // last Tick or the start, not since the recording began.
                var total = (int)sw.ElapsedMilliseconds;
                streamSequence.RealTime.Add(total);
                // A null step carrying the final delay marks the end of the sequence.
                streamSequence.Step.Add(null);
                sw.Stop();
                // Clears the output flag of every item already in the list before the new item is
                // added.
                SetOutput(false);

                sequenceItems.Add(new SequenceItem(streamSequence, true));
                sequenceItems.Refresh();
                Update?.Invoke(null, null);
            }
            // Grid editing is blocked while recording and allowed again once recording stops.
            if (gridView != null)
            {
                gridView.Enabled = !Recording;
            }
        }
        /// <summary>
        /// Creates the output pack on first use, even when not recording. While recording, the time
        /// since the previous Tick goes to the first new pack only and the rest get zero. For
        /// example, a Tick 120 ms after the last one with three packs adds delays 120, 0, 0.
        /// </summary>
        public void Tick(List<StreamPack> streamContent, StreamPack saveStreamPack)
        {
            CreateOutputPack(saveStreamPack);
            if (Recording)
            {
                var delay = (int)sw.ElapsedMilliseconds;
                sw.Restart();
                foreach (var content in streamContent)
                {
                    streamSequence.RealTime.Add(delay);
                    streamSequence.Step.Add(content);
                    delay = 0;
                }
            }
        }
        /// <summary>
        /// Counts the steps of the current or last recording, including the initial packs and, once
        /// recording has stopped, the closing null step.
        /// </summary>
        public int StepCount()
        {
            if (streamSequence != null) return streamSequence.Step.Count;
            else return 0;
        }
        /// <summary>
        /// Returns the text from g.dc.bot() instead of a number when the list is empty.
        /// </summary>
        public string GetSequenceCount()
        {
            if (sequenceItems.Count <= 0) return g.dc.bot();
            else return sequenceItems.Count.ToString();
        }

        // internal
        void SetOutput(int index, bool flag = true)
        {
            // Clears every output flag, then sets only the one at index, so at most one item is
            // marked as output.
            foreach (var item in sequenceItems)
            {
                item.Output = false;
            }
            sequenceItems[index].Output = flag;
        }
        /// <summary>
        /// Makes the same exclusive selection as the index overload, but picks the item by
        /// reference.
        /// </summary>
        void SetOutput(SequenceItem item, Boolean flag = true)
        {
            foreach (var i in sequenceItems)
            {
                i.Output = false;
            }
            item.Output = flag;
        }
        /// <summary>
        /// Unlike the other overloads, this sets every item to the same flag.
        /// </summary>
        void SetOutput(Boolean flag)
        {
            foreach (var item in sequenceItems)
            {
                item.Output = flag;
            }
        }

        /// <summary>
        /// Rebuilds the window when it was never made or is no longer loaded. The grid, however, is
        /// built once and reused, so its event handlers and DataStore are attached only once.
        /// </summary>
        public void OpenManager()
        {
            if (sequenceForm == null || sequenceForm.Loaded == false)
            {
                label = new Label { Text = g.dc.boy() };

                if (gridView == null)
                {
                    gridView = new GridView() { AllowMultipleSelection = false };
                    // The event handlers find columns by HeaderText: the header g.dc.bpa() marks
                    // the output checkbox, and the last column's g.dc.bpk() marks the cell that
                    // removes an item on double-click.
                    gridView.Columns.Add(new GridColumn {
                        DataCell = new CheckBoxCell(g.dc.bpa()),
                        HeaderText = g.dc.bpa(),
                        AutoSize = true,
                        Editable = true
                    });
                    gridView.Columns.Add(new GridColumn {
                        DataCell = new TextBoxCell(g.dc.bpb()) { TextAlignment = TextAlignment.Left },
                        HeaderText = g.dc.bpb(),
                        Width = 140,
                        Editable = true
                    });
                    gridView.Columns.Add(new GridColumn {
                        DataCell = new TextBoxCell(g.dc.bpc()) { TextAlignment = TextAlignment.Center },
                        HeaderText = g.dc.bpd(),
                        AutoSize = true,
                        Editable = true
                    });
                    gridView.Columns.Add(new GridColumn {
                        DataCell = new TextBoxCell(g.dc.bpe()) { TextAlignment = TextAlignment.Center },
                        HeaderText = g.dc.bpe(),
                        AutoSize = true,
                        Editable = false
                    });
                    gridView.Columns.Add(new GridColumn {
                        DataCell = new TextBoxCell(g.dc.bpf()) { TextAlignment = TextAlignment.Center },
                        HeaderText = g.dc.bpf(),
                        AutoSize = true, 
                        Editable = false });

                    // Two of these checkbox columns are hidden but stay bound and editable.
                    gridView.Columns.Add(new GridColumn { DataCell = new CheckBoxCell(g.dc.bpg()), HeaderText = g.dc.bpg(), Visible = false, AutoSize = true, Editable = true });
                    gridView.Columns.Add(new GridColumn { DataCell = new CheckBoxCell(g.dc.bph()), HeaderText = g.dc.bph(), AutoSize = true, Editable = true });
                    gridView.Columns.Add(new GridColumn { DataCell = new CheckBoxCell(g.dc.bpi()), HeaderText = g.dc.bpi(), Visible = false, AutoSize = true, Editable = true });
                    gridView.Columns.Add(new GridColumn { DataCell = new CheckBoxCell(g.dc.bpj()), HeaderText = g.dc.bpj(), AutoSize = true, Editable = true });
                    gridView.Columns.Add(new GridColumn { DataCell = new CheckBoxCell(g.dc.bmp()), HeaderText = g.dc.bmp(), AutoSize = true, Editable = true });
                    gridView.Columns.Add(new GridColumn {
                        DataCell = new TextBoxCell(g.dc.bpk()) { TextAlignment = TextAlignment.Center },
                        HeaderText = g.dc.bpk(),
                        AutoSize = true
                    });
                    gridView.CellEdited += Cell_Edited;
                    gridView.CellDoubleClick += Cell_Remove;
                    gridView.DataStore = sequenceItems;
                }
                var clear_button = new Button { Text = g.dc.bpl() };
                clear_button.Click += Clear_item;
                var layout = new StackLayout
                {
                    Spacing = 10,
                    Padding = new Padding(10),
                    Orientation = Orientation.Vertical,
                    Items = {
                        new StackLayoutItem(label, HorizontalAlignment.Left, false),
                        new StackLayoutItem(gridView, HorizontalAlignment.Stretch, true),
                        new StackLayoutItem(clear_button, HorizontalAlignment.Right, false),
                    }
                };
                // The window is owned by the Grasshopper document editor window.
                sequenceForm = new Form
                {
                    Owner = Grasshopper.Instances.EtoDocumentEditor,
                    Height = 400,
                    Width = 700,
                    MinimumSize = new Size(300, 300),
                    Title = g.dc.bpm(),
                    Content = layout
                };
            }
            // Runs on every call, so reopening an existing window also reflects the current
            // recording state.
            gridView.Enabled = !Recording;
            sequenceForm.BringToFront();
            sequenceForm.Show();
        }
        /// <summary>
        /// Returns null rather than an empty list when there are no items, which makes WriteCache
        /// skip writing.
        /// </summary>
        List<IStream> Serialize()
        {
            List<IStream> list = null;
            if (sequenceItems.Count > 0)
            {
                list = new List<IStream>();
                foreach (var s in sequenceItems)
                {
                    list.Add(s.StreamSequence);
                }
            }
            return list;
        }
        /// <summary>
        /// Appends to the current items without clearing them first. Each entry is cast to
        /// StreamSequence.
        /// </summary>
        void Deserialize(List<IStream> list)
        {
            foreach (var s in list)
            {
                sequenceItems.Add(new SequenceItem((StreamSequence)s, false));
            }
        }
        /// <summary>
        /// Reads the byte array stored under the key from g.dc.bpn(). A missing key or an empty
        /// array leaves the list unchanged.
        /// </summary>
        public void ReadCache(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists(g.dc.bpn()))
            {
                var data = reader.GetByteArray(g.dc.bpn());
                if (data != null && data.Length > 0)
                {
                    Deserialize(MessagePackSerializer.Deserialize<List<IStream>>(data));
                }
            }
        }
        /// <summary>
        /// Writes nothing when no output pack exists yet or the list is empty, so a later read
        /// finds no key.
        /// </summary>
        public void WriteCache(GH_IO.Serialization.GH_IWriter writer)
        {
            var stream = Serialize();
            if (streamPackSequence != null && stream != null)
            {
                writer.SetByteArray(g.dc.bpn(), MessagePackSerializer.Serialize<List<IStream>>(stream));
            }
        }

        // event
        void Cell_Edited(object sender, GridViewCellEventArgs e)
        {
            // Only the output checkbox column changes the output pack. Unchecking clears Create,
            // and checking makes that row the only output. This relies on streamPackSequence
            // having been built by Tick or Record. Edits to other columns only refresh the list
            // and notify subscribers.
            if (e.GridColumn.HeaderText == g.dc.bpa())
            {
                if (!((SequenceItem)e.Item).Output)
                {
                    streamPackSequence.Create = null;
                }
                else
                {
                    streamPackSequence.Create = new List<IStream> { ((SequenceItem)e.Item).StreamSequence };
                    SetOutput((SequenceItem)e.Item, true);
                }
            }
            sequenceItems.Refresh();
            Update?.Invoke(null, null);
        }
        void Cell_Remove(object sender, GridCellMouseEventArgs e)
        {
            // A negative row means the double-click was not on a data row, so nothing is removed.
            if (e.Row < 0) return;
            if (e.GridColumn.HeaderText == g.dc.bpk())
            {
                sequenceItems.Remove((SequenceItem)e.Item);
                // After a removal the output falls back to the first remaining item, whichever
                // item was selected before. With no items left, the output pack carries no
                // sequence.
                if (sequenceItems.Count == 0)
                {
                    streamPackSequence.Create = null;
                }
                else
                {
                    streamPackSequence.Create = new List<IStream> { sequenceItems[0].StreamSequence };
                    SetOutput(sequenceItems[0], true);
                }
                sequenceItems.Refresh();
                Update?.Invoke(null, null);
            }
        }
        // Button
        void Clear_item(object sender, EventArgs e)
        {
            // Only hides the window and leaves the items as they are. OpenManager shows the same
            // form again while it is still loaded.
            sequenceForm.Visible = false;
        }
    }
}
