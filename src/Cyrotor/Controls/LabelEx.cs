/*
 * A Label that runs a bound command when tapped, passing CommandParameter to both CanExecute and
 * Execute.
 */
namespace Cyrotor.Controls
{
    using System.Windows.Input;
    using Xamarin.Forms;

    /// <summary>
    /// A Label that runs Command with CommandParameter when it is tapped and the command can run.
    /// </summary>
    public class LabelEx : Label
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(LabelEx), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create("CommandParameter", typeof(object), typeof(LabelEx), null);

        public LabelEx()
        {
            var tap = new TapGestureRecognizer();
            // Command and parameter are read at tap time, so rebinding either after construction
            // takes effect on the next tap. With no command, or with CanExecute returning false,
            // the tap does nothing.
            tap.Tapped += (s, e) =>
            {
                if (Command != null && Command.CanExecute(CommandParameter))
                    Command.Execute(CommandParameter);
            };
            GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
