/*
 * Grasshopper component that sends a short text command through the connector wired to its only
 * input. SolveInstance only stores that connector, and the work happens in the context menu, where
 * a text box publishes its contents when Return is pressed. The typed text is wrapped in a
 * StreamCommand inside a StreamPack carrying the connector's nick. A solve is then scheduled so
 * the component redraws with its new message.
 */
using System;
using System.Windows.Forms;

using Grasshopper.GUI;
using Grasshopper.Kernel;

namespace CalleVik.Publish
{
    public class PublishMessage : GH_Component
    {
        /// <summary>
        /// Set by each solve and read by the menu, so the menu uses the connector from the last
        /// solve.
        /// </summary>
        private Parameter.Connector connector = null;

        public PublishMessage() : base(
            g.PublishMessage.name,
            g.PublishMessage.name,
            g.PublishMessage.description,
            g.category.main,
            g.folder.second)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Parameter.ConnectorParam(), g.InputConnector.name, g.InputConnector.nickname, g.InputConnector.description, GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }
        /// <summary>
        /// There are no outputs; the solve only refreshes connector.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.GetData(0, ref connector);
        }
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);
            // Keeps the menu open while the pointer is over it, so typing in the text box does not
            // close it.
            menu.MouseEnter += (a, b) => menu.AutoClose = false;
            menu.MouseLeave += (a, b) => menu.AutoClose = true;

            if (IsConnected())
            {
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.PublishMessage.topic + connector.Topic.ToUpper()));
                ToolStripTextBox sendMsg = Menu_AppendTextItem(menu, g.PublishMessage.prompt, (a, b) =>
                {
                    if (b.KeyCode == System.Windows.Forms.Keys.Return)
                    {
                        // Accepts 1 to 63 characters. Empty or longer text gets a remark and is
                        // not sent.
                        if (a.Text.Length > 0 && a.Text.Length < 64)
                        {
                            if (connector != null && (connector.HaveConnection()))
                            {
                                // Errors thrown while building or publishing are shown as runtime
                                // errors and do not escape the key handler.
                                try
                                {
                                    // The command text is the connector's nick, then the
                                    // g.CalleVik.access string, then the typed text.
                                    Stream.StreamCommand cmd = new Stream.StreamCommand
                                    {
                                        Type = 0,
                                        Command = connector.Nick + g.CalleVik.access + a.Text
                                    };

                                    Stream.StreamPack pack = new Stream.StreamPack
                                    {
                                        Nick = connector.Nick,
                                        Type = 5,
                                        Create = [cmd]
                                    };

                                    connector.PublishStream(g.log.command, pack);
                                    Message = g.log.publishCMD + connector.Topic;
                                    // Closes the menu and schedules a solve so the new Message is
                                    // drawn.
                                    menu.Close();
                                    ScheduleUpdate();
                                }
                                catch (Exception ex)
                                { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message); }
                            }
                            else
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, g.PublishMessage.inactiveMessage);
                        }
                        else
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, g.PublishMessage.characterLimit);
                        // Redraws the canvas so remarks and errors added in this handler show at
                        // once.
                        Grasshopper.Instances.InvalidateCanvas();
                    }
                }, null, false);
                sendMsg.ToolTipText = g.PublishMessage.pressReturn;
                // Clicking the box clears the previous text.
                sendMsg.Click += (a, b) => sendMsg.Clear();
            }
            else
                Menu_AppendItem(menu, g.PublishMessage.noConnectionPrompt).Enabled = false;
            return true;
        }

        /// <summary>
        /// Needs a wired source and a logged-in connector from the last solve.
        /// </summary>
        private bool IsConnected()
        {
            return (Params.Input[0].SourceCount > 0 && connector != null && connector.HaveLogin());
        }
        /// <summary>
        /// Expires through a scheduled solution rather than recomputing inside the menu handler.
        /// </summary>
        private void ScheduleUpdate()
        {
            OnPingDocument()?.ScheduleSolution(1, ExpireDelegate);
        }
        protected override System.Drawing.Bitmap Icon => Icon_24x24.PUBLISH_MESSAGE;
        public override Guid ComponentGuid => new Guid(g.PublishMessage.id);

        private void ExpireDelegate(GH_Document doc)
        {
            ExpireSolution(false);
        }
    }
}
