using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace FENLAVIA.ReSharperPlugin.Tests
{
  /// <summary>
  /// Answers the modal windows the host opens, one step per timer tick, on the test's own thread (the
  /// modal loops pump the timer). A window left without a step is closed, so a test cannot hang.
  /// </summary>
  public sealed class Dialogs : IDisposable
  {
    private readonly Timer timer_ = new Timer { Interval = 150 };
    private readonly Queue<Action<Form>> steps_;

    public Dialogs(params Action<Form>[] steps)
    {
      steps_ = new Queue<Action<Form>>(steps);
      timer_.Tick += OnTick;
      timer_.Start();
    }

    public int StepsLeft => steps_.Count;

    private void OnTick(object sender, EventArgs e)
    {
      Form top = null;
      foreach (Form form in Application.OpenForms)
        if (form.Visible && form.DialogResult == DialogResult.None)
          top = form;
      if (top == null)
        return;
      if (steps_.Count == 0)
        top.Close();
      else
        steps_.Dequeue()(top);
    }

    public static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true)[0];

    public static void Next(Form form) => ((Button)form.AcceptButton).PerformClick();

    /// <summary>Types a resource key as a user would: the combo box raises TextUpdate.</summary>
    public static void Key(Form form, string key)
    {
      var combo = Find<ComboBox>(form, "cmbResourceKey");
      combo.Text = key;
      typeof(ComboBox).GetMethod("OnTextUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(combo, new object[] { EventArgs.Empty });
    }

    public static void SameStrings(Form form, bool check) => Find<CheckBox>(form, "chkMoveSameStrings").Checked = check;

    public void Dispose() => timer_.Dispose();
  }
}
