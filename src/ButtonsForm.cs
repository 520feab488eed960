/*
 * Shows the configured buttons in an editable grid with name, description, input and stream
 * columns, and on OK writes the rows back. SaveButtons rebuilds a ButtonConfig list from the grid
 * rows in row order, hands it to ButtonsManager and saves it to disk. Anuluj closes the dialog
 * with Cancel and the edits are dropped.
 */
using LWDS.Configuration;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LWDS {
    public class ButtonsForm : Form {
        internal readonly DataGridView grid = new DataGridView() { Dock = DockStyle.Fill };

        public ButtonsForm() {
            Text = "Przyciski";
            Width = 560;
            grid.Columns.Add("Name", "Nazwa");
            grid.Columns.Add("Description", "Opis");
            // ValueType int makes edited cells hold int values, which the as int? reads in
            // SaveButtons depend on; a cell holding any other type is read as -1.
            grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Wejście", ValueType = typeof(int) });
            grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Strumień", ValueType = typeof(int) });
            // Rows follow the manager's list order, so row i edits button i and the saved list
            // keeps that order.
            foreach (var button in ButtonsManager.GetInstance().Buttons) {
                grid.Rows.Add(button.Name, button.Description, button.InputNumber, button.StreamNumber);
            }
            var ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            // Only OK saves. The handler runs before the modal dialog returns, so the caller sees
            // OK only after the list is stored.
            ok.Click += (s, e) => SaveButtons();
            var buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 35 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(new Button() { Text = "Anuluj", DialogResult = DialogResult.Cancel });
            Controls.Add(grid);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Each row becomes one ButtonConfig. For example, a row ("Studio", null, 1, 300) gives
        /// Name Studio, a null Description, InputNumber 1 and StreamNumber 300.
        /// </summary>
        internal void SaveButtons() {
            var buttons = new List<ButtonConfig>();
            foreach (DataGridViewRow row in grid.Rows) {
                // The grid's blank row for new entries would otherwise be saved as a nameless
                // button with both numbers -1.
                if (row.IsNewRow) continue;
                buttons.Add(new ButtonConfig() {
                    Name = row.Cells[0].Value as string,
                    Description = row.Cells[1].Value as string,
                    // An empty number cell stays unset (-1), so its button is disabled.
                    InputNumber = row.Cells[2].Value as int? ?? -1,
                    StreamNumber = row.Cells[3].Value as int? ?? -1
                });
            }
            // The new list is set before Save, so Save writes the edited buttons.
            ButtonsManager.GetInstance().SetButtons(buttons);
            ButtonsManager.GetInstance().Save();
        }
    }
}
