/*
 * Hidden Windows Forms window whose only visible part is a notification-area icon with a context
 * menu. The menu items and a double-click on the icon forward to ViewController, which starts or
 * stops everything, opens windows and exits. The form starts minimized at near-zero opacity and
 * hides itself on load and on minimize. A close by the user is turned into hiding, so that kind of
 * close never closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


using System.Net.Sockets;

using System.Windows;

using System.Collections.Generic;
using DorbeVan.Manager.Core;

namespace DorbeVan.Manager {
    public class Tray : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon TrayIcon;
        private System.Windows.Forms.ContextMenuStrip trayContextMenuStrip;

        #region context menu items
        private System.Windows.Forms.ToolStripMenuItem About;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem StartAll;
        private System.Windows.Forms.ToolStripMenuItem StopAll;
        private System.Windows.Forms.ToolStripMenuItem Settings;
        private System.Windows.Forms.ToolStripMenuItem Manager;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem Exit;
        #endregion

        /// <summary>
        /// Disposing components also disposes the NotifyIcon and context menu created with it,
        /// which takes the icon out of the notification area.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menu in display order with separators between groups, wires each item's Click
        /// handler, and loads both icons from the form's resources.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = 
                new System.ComponentModel.ComponentResourceManager(typeof(Tray));

            this.TrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.trayContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);

            this.StartAll = new System.Windows.Forms.ToolStripMenuItem();
            this.StopAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.Settings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.Manager = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.About = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.Exit = new System.Windows.Forms.ToolStripMenuItem();

            this.trayContextMenuStrip.SuspendLayout();
            this.SuspendLayout();

            // TrayIcon
            this.TrayIcon.ContextMenuStrip = this.trayContextMenuStrip;
            this.TrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("TrayIcon.Icon")));
            this.TrayIcon.Text = "DorbeVan";
            this.TrayIcon.Visible = true;
            this.TrayIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.TrayIcon_MouseDoubleClick);

            // trayContextMenuStrip
            this.trayContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.StartAll,
                this.StopAll,
                this.toolStripSeparator2,
                this.Settings,
                this.toolStripSeparator3,
                this.Manager,
                this.toolStripSeparator1,
                this.About,
                this.toolStripSeparator4,
                this.Exit});

            this.trayContextMenuStrip.Name = "trayContextMenuStrip";
            this.trayContextMenuStrip.Size = new System.Drawing.Size(128, 160);
            this.trayContextMenuStrip.Opening += 
                new System.ComponentModel.CancelEventHandler(this.trayContextMenuStrip_Opening);

            //
            // StartAll
            //
            this.StartAll.Name = "StartAll";
            this.StartAll.Size = new System.Drawing.Size(127, 22);
            this.StartAll.Text = "Start All";
            this.StartAll.Click += new System.EventHandler(this.StartAll_Click);

            //
            // StopAll
            //
            this.StopAll.Name = "StopAll";
            this.StopAll.Size = new System.Drawing.Size(127, 22);
            this.StopAll.Text = "Stop All";
            this.StopAll.Click += new System.EventHandler(this.StopAll_Click);

            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(124, 6);

            //
            // Settings
            //
            this.Settings.Name = "Settings";
            this.Settings.Size = new System.Drawing.Size(127, 22);
            this.Settings.Text = "Settings";
            this.Settings.Click += new System.EventHandler(this.Settings_Click);

            //
            // toolStripSeparator3
            //
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(124, 6);

            //
            // Manager
            //
            this.Manager.Name = "Manager";
            this.Manager.Size = new System.Drawing.Size(127, 22);
            this.Manager.Text = "Manager";
            this.Manager.Click += new System.EventHandler(this.Manager_Click);

            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(124, 6);

            //
            // About
            //
            this.About.Name = "About";
            this.About.Size = new System.Drawing.Size(127, 22);
            this.About.Text = "About";
            this.About.Click += new System.EventHandler(this.About_Click);

            //
            // toolStripSeparator4
            //
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(124, 6);

            //
            // Exit
            //
            this.Exit.Name = "Exit";
            this.Exit.Size = new System.Drawing.Size(127, 22);
            this.Exit.Text = "Exit";
            this.Exit.Click += new System.EventHandler(this.Exit_Click);

            //
            // Tray
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(115, 66);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "Tray";
            this.Opacity = 0.01D;
            this.Text = "Intelligent Eye Client";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Tray_FormClosing);
            this.Load += new System.EventHandler(this.Tray_Load);
            this.Resize += new System.EventHandler(this.Tray_Resize);

            this.trayContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public Tray() {
            InitializeComponent();
        }

        private void Tray_Load(object sender, EventArgs e) {
            // Restoring Normal before hiding means a later Display shows a normal window rather
            // than a minimized one. ShowInTaskbar false keeps the hidden form off the taskbar.
            WindowState = FormWindowState.Normal;
            Visible = false;
            TrayIcon.Visible = true;
            ShowInTaskbar = false;
        }

        private void Tray_Resize(object sender, System.EventArgs e) {
            // Minimizing hides the form entirely and leaves only the tray icon.
            if (WindowState == FormWindowState.Minimized) {
                Visible = false;
                TrayIcon.Visible = true;
            }
        }

        /// <summary>
        /// Closing by the user is cancelled and the form only hidden, so the window's close box
        /// never ends the process; the Exit item and Windows shutting down close it.
        /// </summary>
        private void Tray_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            e.Cancel = true;

            Visible = false;
            TrayIcon.Visible = true;
        }

        /// <summary>
        /// Undoes the hiding done by Load, Resize and FormClosing, and brings the form to the
        /// front.
        /// </summary>
        public void Display() {
            this.Visible = true;
            WindowState = FormWindowState.Normal;
            Activate();
        }

        #region context menu events

        private void trayContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
        }

        #region Start stop toggles
        private void StartAll_Click(object sender, System.EventArgs e) {
            ViewController.StartAll();
        }

        private void StopAll_Click(object sender, System.EventArgs e) {
            ViewController.StopAll();
        }
        #endregion

        private void Settings_Click(object sender, System.EventArgs e) {
            ViewController.ShowSettings();
        }

        private void Manager_Click(object sender, System.EventArgs e) {
            ViewController.ShowManager();
        }

        private void About_Click(object sender, System.EventArgs e) {
            ViewController.ShowAbout();
        }

        private void Exit_Click(object sender, EventArgs e) {
            ViewController.Exit();
        }
        #endregion

        private void TrayIcon_MouseDoubleClick(object sender, MouseEventArgs e) {
            // A double-click opens the main window through ViewController instead of showing this
            // form.
            ViewController.ShowMain();        
        }
    }
}
