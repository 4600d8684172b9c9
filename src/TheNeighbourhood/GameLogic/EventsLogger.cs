/*
 * Writes a timestamped rich-text info line to SOLLETROLogger whenever one of the three static
 * PropertyChanged events fires. Listen and Shut add and remove the same handlers, so each Listen
 * should be matched by one Shut; calling Listen twice logs every change twice.
 */
namespace TheNeighbourhood.GameLogic
{
    using System.ComponentModel;
    using SOLLETRO;

    public class EventsLogger
    {
        public void Listen()
        {
            TheNeighbourhoodCtrl.TheNeighbourhoodPropertyChanged += this.OnTheNeighbourhoodPropertyChanged;
            GameCtrl.GamePropertyChanged += this.OnGamePropertyChanged;
            RoundCtrl.RoundPropertyChanged += this.OnRoundPropertyChanged;
        }

        public void Shut()
        {
            TheNeighbourhoodCtrl.TheNeighbourhoodPropertyChanged -= this.OnTheNeighbourhoodPropertyChanged;
            GameCtrl.GamePropertyChanged -= this.OnGamePropertyChanged;
            RoundCtrl.RoundPropertyChanged -= this.OnRoundPropertyChanged;
        }

        public static void LogEvent(string message)
        {
            // Time is formatted with two decimals and placed before the message, e.g. "12.35:
            // message".
            SOLLETROLogger.Info(string.Format("{1:0.00}: <size=14><b><color=#FFD940>{0}</color></b></size>", message, UnityEngine.Time.time));
        }

        private void OnTheNeighbourhoodPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            LogPropertyChanged("TheNeighbourhood", args.PropertyName);
        }

        private void OnGamePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            LogPropertyChanged("Game", args.PropertyName);
        }

        private void OnRoundPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Round Cooldown changes are not logged; every other round property is.
            if (args.PropertyName != "Cooldown") {
                LogPropertyChanged("Round", args.PropertyName);
            }
        }

        private void LogPropertyChanged(string modelName, string propertyName)
        {
            SOLLETROLogger.Info(string.Format("{2:0.00}: <size=14><b><color=#8FB258>{0}</color></b></size>: <b>{1}</b> changed.", modelName, propertyName, UnityEngine.Time.time));
        }
    }
}
