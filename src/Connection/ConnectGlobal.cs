/*
 * Publishes the active Rhino viewport camera as a user pose over a message connection, and outputs
 * the connection object for downstream components. SolveInstance reads the three boolean inputs
 * and opens or closes the connection on their edges. Once the connector raises OnConnect, a 250 ms
 * timer republishes the camera only when it has moved. The timer thread and the solver thread
 * share the user pose, the last camera vectors and lastFlag under userLock. Every pose is tagged
 * with one owner string and a flag: CONNECT and DISCONNECT bracket a session, then the first pose
 * carries INIT and later ones UPDATE.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using CalleVik.Stream;
using System.Windows.Forms;
using CalleVik.Message;
using System.Timers;
using CalleVik.Parameter;
using CalleVik.Connection.UI;
using System.Drawing;
using Utils = CalleVik.Utils;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;

namespace CalleVik.Connection
{
    /// <summary>
    /// Lifetime runs in a fixed order: AddedToDocument loads the saved settings, hooks events and
    /// builds the timer. OnConnect starts the timer, and RemovedFromDocument tears everything down
    /// in reverse.
    /// </summary>
    public class ConnectGlobal : GH_Component
    {
        /// <summary>
        /// Last value read from input 0; SolveInstance compares it with the live connection state
        /// to decide whether to connect or disconnect.
        /// </summary>
        private bool connect;
        /// <summary>
        /// Action flag for the next pose publish; reset to INIT after each connect or disconnect
        /// pack, then set to UPDATE after the first pose is sent.
        /// </summary>
        private Utils.ActionFlag lastFlag;
        /// <summary>
        /// Input 1 and input 2 values; both are copied into every published pose, and both are
        /// false when RegisterInputParams reads them as defaults.
        /// </summary>
        private bool point;
        private bool follow;
        /// <summary>
        /// Camera state at the last publish, used only for change detection so the timer sends
        /// nothing while the view is still.
        /// </summary>
        private Point3d lastCameraPoint;
        private Vector3d lastCameraForward;
        private Vector3d lastCameraUp;
        private readonly Connector connector = new Connector(false);
        /// <summary>
        /// Created once per component instance, so every pack this component sends carries the same
        /// owner.
        /// </summary>
        private readonly string owner = Utils.CreateOwner();
        /// <summary>
        /// Built in AddedToDocument rather than here, so it exists only while the component is in a
        /// document.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// A single pose object reused for every publish; it is mutated under userLock.
        /// </summary>
        private readonly StreamUser user = new StreamUser();
        /// <summary>
        /// Guards user, lastFlag and the lastCamera fields, because timer ticks run off the UI
        /// thread while SolveInstance and OnConnect run elsewhere.
        /// </summary>
        private readonly object userLock = new object();

        public ConnectGlobal()
            : base(Lang.Txt.Connector,
                  Lang.Txt.Connector,
                  Lang.Txt.Description,
                  Lang.Txt.Category,
                  Lang.Txt.Subcategory)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter(Lang.Txt.Connect, Lang.Txt.Connector, Lang.Txt.ConnectDescription, GH_ParamAccess.item, false);
            pManager.AddBooleanParameter(Lang.Txt.OtherParams[6], Lang.Txt.OtherParams[7], Lang.Txt.OtherParams[8], GH_ParamAccess.item, point);
            pManager.AddBooleanParameter(Lang.Txt.OtherParams[9], Lang.Txt.OtherParams[10], Lang.Txt.OtherParams[11], GH_ParamAccess.item, follow);
            // Input 0 is optional, so an unconnected input makes GetData fail and SolveInstance
            // return without touching the connection.
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ConnectorParam(), Lang.Txt.Connection, Lang.Txt.Connection, Lang.Txt.ConnectionDescription, GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // With no value on input 0 the solve stops here, so nothing is set on the output.
            if (!DA.GetData(0, ref connect))
            {
                return;
            }

            DA.GetData(1, ref point);
            DA.GetData(2, ref follow);

            // Only the edges act: connect when asked and not yet connected, disconnect when
            // connected but no longer asked. A steady input repeats nothing.
            if (!connector.HaveConnection() && connect)
            {
                try
                {
                    connector.ConnectRabbitMQ(PrintLog);
                }
                catch (Exception ex)
                {
                    // Connection failures are caught and shown on the component instead of
                    // aborting the solve.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.ToString());
                }
            }
            else if (connector.HaveConnection() && !connect)
            {
                DisconnectMQ();
            }

            lock (userLock)
            {
                // Forced so that a change to the point or follow inputs is sent even when the
                // camera has not moved, since the timer only publishes on camera change.
                PublishCameraPosition(true);
            }

            DA.SetData(0, connector);
        }
        public override void AddedToDocument(GH_Document document)
        {
            // Utils.Doc is shared state read by PublishCameraPosition; it is refreshed here and on
            // each document event.
            Utils.Doc = Rhino.RhinoDoc.ActiveDoc;

            connector.UserName = GetValue(Lang.Txt.UserName, connector.DefaultUserName);
            // The stored password is DPAPI-protected text, or the plain default; UnprotectPassword
            // turns either into the plain password.
            connector.Password = UnprotectPassword(GetValue(Lang.Txt.Password, connector.DefaultPassword));
            connector.DomainIndex = GetValue(Lang.Txt.DomainIndex, 0);
            connector.SubTopic = GetValue(Lang.Txt.OtherParams[17], null);

            // Fetches the client configuration with the loaded credentials; the outcome arrives
            // later through OnLogin and PrintLog.
            connector.GetClientConfig(PrintLog);

            Rhino.RhinoDoc.DocumentPropertiesChanged += OnDocumentChanged;
            Rhino.RhinoDoc.EndOpenDocument += OnDocumentOpen;

            connector.OnLogin += OnLogin;
            connector.OnConnect += OnConnect;
            timer = new System.Timers.Timer();
            timer.Elapsed += OnTimeUp;
            // The timer gets its interval here but is not started; OnConnect starts it once a
            // connection exists.
            timer.Interval = 250;

            Utils.AddToggleInput(this.Params, this.Attributes, 0);
            Utils.AddToggleInput(this.Params, this.Attributes, 2);
        }
        public override void RemovedFromDocument(GH_Document document)
        {
            // Sends the disconnect pack and closes the connection before the handlers are detached
            // and the timer is disposed.
            DisconnectMQ();

            Rhino.RhinoDoc.DocumentPropertiesChanged -= OnDocumentChanged;
            Rhino.RhinoDoc.EndOpenDocument -= OnDocumentOpen;
            connector.OnLogin -= OnLogin;
            connector.OnConnect -= OnConnect;
            timer.Elapsed -= OnTimeUp;
            timer.Dispose();
        }
        /// <summary>
        /// Both document events repoint Utils.Doc at the now active document and queue a re-solve,
        /// so the camera is read from the right views.
        /// </summary>
        private void OnDocumentOpen(object sender, Rhino.DocumentOpenEventArgs e)
        {
            Utils.Doc = Rhino.RhinoDoc.ActiveDoc;
            UpdateDisplay();
        }
        private void OnDocumentChanged(object sender, Rhino.DocumentEventArgs e)
        {
            Utils.Doc = Rhino.RhinoDoc.ActiveDoc;
            UpdateDisplay();
        }
        private void OnLogin(object sender, EventArgs e)
        {
            if (connector != null)
            {
                if (connector.HaveLogin())
                {
                    // Keeps a saved domain index inside the fetched config list; with 3 configs a
                    // saved index of 5 becomes 0.
                    connector.DomainIndex = connector.DomainIndex >= connector.ClientConfig.Length ? (short)0 : connector.DomainIndex;
                }
            }
        }
        private void OnConnect(object sender, EventArgs e)
        {
            lock (userLock)
            {
                // Announces the user with a CONNECT pack and resets lastFlag, so the first timer
                // pose goes out as INIT.
                CreateUserConnectStream();
            }
            timer.Start();
            UpdateDisplay();
        }
        /// <summary>
        /// Mode 0 adds a warning; any other mode clears the messages and shows the text as the
        /// component's message. The canvas is redrawn either way.
        /// </summary>
        private void PrintLog(string message, int mode = 0)
        {
            if (mode == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message);
            }
            else
            {
                ClearRuntimeMessages();
                Message = message;
            }

            Instances.InvalidateCanvas();
        }
        /// <summary>
        /// Runs on a timer thread every 250 ms while connected; it publishes only when the camera
        /// differs from the last sent pose.
        /// </summary>
        private void OnTimeUp(object sender, ElapsedEventArgs e)
        {
            lock (userLock)
            {
                PublishCameraPosition();
            }
        }
        private void CreateUserConnectStream()
        {
            if (connector.HaveConnection())
            {
                connector.CreateSingleStreamPack(null, Utils.TypeFlag.USER, owner, Utils.ActionFlag.CONNECT, out List<StreamPack> userStreamPacks, out StreamPack _, false, false);
                connector.PublishStream(Lang.Txt.CallevikStreamTopic, userStreamPacks, null, OnPublishResult);
            }

            lastFlag = Utils.ActionFlag.INIT;
        }
        /// <summary>
        /// The timer is stopped first, so no new ticks start while the disconnect pack is built and
        /// the connection is closed.
        /// </summary>
        private void DisconnectMQ()
        {
            timer.Stop();
            lock (userLock)
            {
                CreateUserDisconnectStream();
            }

            connector.DisconnectRabbitMQ();
        }
        /// <summary>
        /// Sent while the connection is still open, so the DISCONNECT pack goes out before
        /// DisconnectRabbitMQ runs.
        /// </summary>
        private void CreateUserDisconnectStream()
        {
            if (connector.HaveConnection())
            {
                connector.CreateSingleStreamPack(null, Utils.TypeFlag.USER, owner, Utils.ActionFlag.DISCONNECT, out List<StreamPack> userStreamPacks, out StreamPack _, false, false);
                connector.PublishStream(Lang.Txt.CallevikStreamTopic, userStreamPacks, null, OnPublishResult);
            }

            lastFlag = Utils.ActionFlag.INIT;
        }
        /// <summary>
        /// Skips silently when there is no active view or no connection. Otherwise it compares
        /// position, forward and up with the last sent values, and force bypasses that comparison.
        /// </summary>
        private void PublishCameraPosition(bool force = false)
        {
            if (Utils.Doc.Views.ActiveView == null || !connector.HaveConnection())
            {
                return;
            }

            var pos = Utils.Doc.Views.ActiveView.ActiveViewport.CameraLocation;
            // The viewport's camera Z axis points back toward the viewer, so it is negated to give
            // the viewing direction.
            var forward = Utils.Doc.Views.ActiveView.ActiveViewport.CameraZ * -1.0;
            var up = Utils.Doc.Views.ActiveView.ActiveViewport.CameraY;

            if (force || lastCameraPoint != pos || lastCameraForward != forward || lastCameraUp != up)
            {
                //so far this is the view of camera
                user.Position = new float[3] { (float)pos.X, (float)pos.Y, (float)pos.Z };
                user.Forward = new float[3] { (float)forward.X, (float)forward.Y, (float)forward.Z };
                user.Upward = new float[3] { (float)up.X, (float)up.Y, (float)up.Z };
                // Field of view is derived from the viewport lens length, so zooming by lens
                // changes alone also counts as a new pose.
                user.FOV = Utils.LensLengthToFOV(Utils.Doc.Views.ActiveView.ActiveViewport);
                user.Point = point;
                user.Follow = follow;
                user.Scale = 1;

                if (connector.HaveConnection())
                {
                    connector.CreateSingleStreamPack(user, Utils.TypeFlag.USER, owner, lastFlag, out List<StreamPack> userStreamPacks, out StreamPack _, false, false);
                    connector.PublishStream(Lang.Txt.CallevikStreamTopic, userStreamPacks, null, OnPublishResult);
                }

                // The last camera values are stored only after a pose is built, so a skipped call
                // leaves the previous values for the next comparison.
                lastFlag = Utils.ActionFlag.UPDATE;
                lastCameraPoint = pos;
                lastCameraForward = forward;
                lastCameraUp = up;
            }
        }
        private void OnPublishResult(bool success, bool overLimit = false, int sent = 0, int bytes = 0, int total = 0)
        {
        }

        #region Methods
        /// <summary>
        /// Builds one of three menus: a login prompt when there is no login, read-only status when
        /// connected, and editable settings when logged in but not connected.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);

            if (connector.HaveLogin())
            {
                if (connector.HaveConnection())
                {
                    Menu_AppendItem(menu, Lang.Txt.Status);

                    Menu_AppendItem(menu, Lang.Txt.AddrHeader + connector.CurrentClientConfig().HostName).Image = Properties.Resources.StCon;
                    Menu_AppendItem(menu, Lang.Txt.UsernameHeader + connector.UserName).Image = Properties.Resources.Avatar;
                    Menu_AppendItem(menu, Lang.Txt.UserRoleHeader + connector.CurrentClientConfig().Role.ToString().ToLower()).Image = Properties.Resources.UserRole;
                    Menu_AppendItem(menu, Lang.Txt.UserNick + connector.Nick).Image = Properties.Resources.Chat;
                    Menu_AppendItem(menu, Lang.Txt.Topic + connector.Topic).Image = Properties.Resources.Bookmark;
                    Menu_AppendItem(menu, Lang.Txt.FileLimitP1 + Utils.ConvertToMB(connector.CurrentClientConfig().PublishLimit) + Lang.Txt.FileLimitP2).Image = Properties.Resources.Gauge;
                    Menu_AppendItem(menu, Lang.Txt.FileLimitS1 + Utils.ConvertToMB(connector.CurrentClientConfig().SaveLimit) + Lang.Txt.FileLimitP2).Image = Properties.Resources.Gauge;
                    Menu_AppendItem(menu, typeof(ConnectGlobal).Assembly.GetName().Version.ToString()).Image = Properties.Resources.Highlight;
                }
                else
                {
                    // Keeps the menu open while the pointer is over it, so typing into its text
                    // boxes does not dismiss it.
                    menu.MouseEnter += (sender, e) =>
                    {
                        menu.AutoClose = false;
                    };
                    menu.MouseLeave += (sender, e) =>
                    {
                        menu.AutoClose = true;
                    };

                    Menu_AppendCustomItem(menu, Utils.CreateHeader(Lang.Txt.ConnectionHeader));
                    var nickRegex = connector.GetRegex(Utils.RegexFlag.NICK);
                    // A nick is accepted only when the regex finds exactly one match; otherwise
                    // the text turns orange and connector.Nick keeps its old value.
                    var nickInterface = Menu_AppendTextItem(menu, connector.Nick, null, (GH_MenuTextBox sender, string input) =>
                    {
                        if (nickRegex.Matches(input).Count == 1)
                        {
                            connector.Nick = input;
                            sender.TextBoxItem.ForeColor = System.Drawing.Color.Black;
                        }
                        else
                        {
                            sender.TextBoxItem.ForeColor = System.Drawing.Color.Orange;
                        }
                    }, false);
                    nickInterface.ToolTipText = Lang.Txt.NickMenuInput;
                    // On losing focus the box shows the last accepted nick again, which discards
                    // any rejected text.
                    nickInterface.LostFocus += (sender, e) =>
                    {
                        nickInterface.Text = connector.Nick;
                        nickInterface.ForeColor = System.Drawing.Color.Black;
                    };
                    nickInterface.KeyDown += (object sender, KeyEventArgs e) =>
                    {
                        if (e.KeyCode == Keys.Enter)
                        {
                            menu.Close();
                        }
                    };

                    Menu_AppendCustomItem(menu, Utils.CreateHeader(Lang.Txt.DomainHeader));
                    ToolStripMenuItem checkedDomain = null;
                    for (int i = 0; i < connector.ClientConfig.Length; i++)
                    {
                        // Each domain item stores its config index in Name; the click handler
                        // parses it back rather than capturing the loop counter.
                        var domainInterface = Menu_AppendItem(menu, connector.ClientConfig[i].Domain + Lang.Txt.Dot + connector.ClientConfig[i].DomainName);

                        if (connector.CurrentClientConfig().Domain == connector.ClientConfig[i].Domain)
                        {
                            checkedDomain = domainInterface;
                            checkedDomain.Checked = true;
                        }

                        domainInterface.Name = i.ToString();
                        domainInterface.ToolTipText = Lang.Txt.ConnectToDomain + connector.ClientConfig[i].Domain.ToUpper() + Lang.Txt.Server;
                        // Acts like a radio group: only an unchecked item does anything. It moves
                        // the check mark, stores and persists the new index, then refreshes the
                        // file list.
                        domainInterface.Click += (sender, e) =>
                        {
                            if (!domainInterface.Checked)
                            {
                                checkedDomain.Checked = false;
                                domainInterface.Checked = true;
                                checkedDomain = domainInterface;
                                connector.DomainIndex = short.Parse(((ToolStripMenuItem)sender).Name);
                                SetValue(Lang.Txt.DomainIndex, connector.DomainIndex);
                                connector.GetFileList();
                            }
                        };
                    }

                    Menu_AppendCustomItem(menu, Utils.CreateHeader(Lang.Txt.TopicHeader));
                    var topicRegex = connector.GetRegex(Utils.RegexFlag.TOPIC);
                    var topicInterface = Menu_AppendTextItem(menu, connector.SubTopic, null, (sender, input) =>
                    {
                        // Input is trimmed and lowercased before checking; empty input is always
                        // accepted and clears the sub-topic. For example, "  Team " is tested as
                        // "team".
                        if (input.Trim().Length == 0 || topicRegex.Matches(input.Trim().ToLower()).Count == 1)
                        {
                            connector.SubTopic = input.Trim().ToLower();
                            SetValue(Lang.Txt.OtherParams[17], input.Trim().ToLower());
                            sender.TextBoxItem.ForeColor = System.Drawing.Color.Black;
                        }
                        else
                        {
                            sender.TextBoxItem.ForeColor = System.Drawing.Color.Orange;
                        }
                    }, false);
                    topicInterface.ToolTipText = Lang.Txt.TopicMenuInput;
                    topicInterface.LostFocus += (sender, e) =>
                    {
                        // The file list is refreshed only when the box loses focus, not on every
                        // keystroke.
                        connector.GetFileList();
                    };
                    topicInterface.KeyDown += (object sender, KeyEventArgs e) =>
                    {
                        if (e.KeyCode == Keys.Enter)
                        {
                            menu.Close();
                        }
                    };

                    Menu_AppendCustomItem(menu, Utils.CreateHeader(Lang.Txt.UserHeaderP1 + connector.CurrentUser.ToUpper() + Lang.Txt.UserHeaderP2));
                    // Credential boxes appear only while the current user is the default account;
                    // a signed-in user gets a logout item instead.
                    if (connector.CurrentUser == connector.DefaultUserName)
                    {
                        var userNameInterface = Menu_AppendTextItem(menu, connector.UserName == connector.DefaultUserName ? Lang.Txt.UserName : connector.UserName, null, (sender, input) =>
                        {
                            // The placeholder label itself is not treated as a user name, so
                            // leaving the prompt text unchanged changes nothing.
                            if (!string.IsNullOrEmpty(input) && input != Lang.Txt.UserName)
                            {
                                connector.UserName = input.Trim().ToLower();
                                SetValue(Lang.Txt.UserName, connector.UserName);
                            }
                        }, false);
                        userNameInterface.ToolTipText = Lang.Txt.UserNameInput;
                        userNameInterface.Click += (sender, e) =>
                        {
                            userNameInterface.Clear();
                        };
                        // When the pointer leaves an empty box, the placeholder or saved name
                        // comes back, and focus returns to the menu.
                        userNameInterface.MouseLeave += (sender, e) =>
                        {
                            if (string.IsNullOrEmpty(userNameInterface.Text))
                            {
                                userNameInterface.Text = connector.UserName == connector.DefaultUserName ? Lang.Txt.UserName : connector.UserName;
                            }

                            menu.Focus();
                        };

                        // The real password is never shown; the box shows either the prompt or the
                        // saved-password label.
                        var password = connector.Password == connector.DefaultPassword ? Lang.Txt.Password : Lang.Txt.PasswordSaved;
                        var passInterface = Menu_AppendTextItem(menu, password, null, (sender, input) =>
                        {
                            if (!string.IsNullOrEmpty(input) && input != Lang.Txt.Password && input != Lang.Txt.PasswordSaved)
                            {
                                connector.Password = input;
                                // The connector gets the plain password, but only the protected
                                // form is written to the component's saved values.
                                SetValue(Lang.Txt.Password, ProtectPassword(input));
                            }
                        }, false);
                        passInterface.ToolTipText = Lang.Txt.PassInput;
                        passInterface.Click += (sender, e) =>
                        {
                            passInterface.Clear();
                        };
                        passInterface.MouseLeave += (sender, e) =>
                        {
                            if (string.IsNullOrEmpty(passInterface.Text))
                            {
                                passInterface.Text = connector.Password == connector.DefaultPassword ? Lang.Txt.Password : Lang.Txt.PasswordSaved;
                            }

                            menu.Focus();
                        };

                        ToolStripMenuItem login = Menu_AppendItem(menu, Lang.Txt.Login);
                        login.ToolTipText = Lang.Txt.RefreshServerList;
                        login.Image = Properties.Resources.Login;
                        login.Click += (sender, e) =>
                        {
                            // Disconnects before requesting the config again, so a new login never
                            // runs on top of a live connection.
                            DisconnectMQ();
                            connector.GetClientConfig(PrintLog);
                            menu.Close();
                        };
                    }
                    else
                    {
                        ToolStripMenuItem logout = Menu_AppendItem(menu, Lang.Txt.UserLogoutP1 + connector.CurrentUser.ToUpper() + Lang.Txt.UserLogoutP2);
                        logout.Image = Properties.Resources.Logout;
                        logout.ToolTipText = Lang.Txt.UserLogoutInput;
                        logout.Click += (sender, e) =>
                        {
                            DisconnectMQ();
                            // Resets to the default credentials in memory and in the saved values,
                            // then fetches the config again as the default user.
                            connector.UserName = connector.DefaultUserName;
                            connector.Password = connector.DefaultPassword;
                            SetValue(Lang.Txt.UserName, connector.DefaultUserName);
                            SetValue(Lang.Txt.Password, connector.DefaultPassword);
                            connector.GetClientConfig(PrintLog);
                            menu.Close();
                        };
                    }

                    Menu_AppendSeparator(menu);
                    ToolStripMenuItem signInterface = Menu_AppendItem(menu, Lang.Txt.SignUp);
                    signInterface.ToolTipText = Lang.Txt.SignUpInput;
                    signInterface.Image = Properties.Resources.Avatar;
                    signInterface.Click += (sender, e) =>
                    {
                        menu.Close();
                        Process.Start(Lang.Txt.SignUpURL);
                    };
                }
            }
            else
            {
                // With no login there is only a disabled item and an action that retries the
                // config fetch.
                Menu_AppendCustomItem(menu, Utils.CreateHeader(Lang.Txt.LoginHeader));
                Menu_AppendItem(menu, Lang.Txt.SwitchToLAN).Enabled = false;
                var login = Menu_AppendItem(menu, Lang.Txt.LoginToday, (sender, e) =>
                {
                    connector.GetClientConfig(PrintLog);
                });
                login.Image = Properties.Resources.Warning;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// The component GUID comes from a language string, so that string must stay fixed for
        /// saved files to find this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Connector;
        public override Guid ComponentGuid => new Guid(Lang.Txt.ConnectorGUID);

        private void UpdateDisplay()
        {
            // Expiry is deferred to a scheduled solution one millisecond later, because the
            // callers are events that can fire outside a solve.
            OnPingDocument()?.ScheduleSolution(1, (_) => ExpireSolution(false));
        }
        // The saved document keeps the password encrypted for the current user (DPAPI), never in plain text.
        private static string ProtectPassword(string password)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// Reverses ProtectPassword by Base64-decoding and then decrypting with DPAPI. Any failure,
        /// such as text that is not Base64 or data protected for another Windows user, returns the
        /// stored string unchanged.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                // the default password, or one kept in plain text
                return stored;
            }
        }
    }
}
