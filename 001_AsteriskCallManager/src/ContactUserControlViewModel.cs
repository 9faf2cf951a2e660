/*
 * Wraps a person search result for display. The score is copied once at construction, so it stays
 * fixed even if Person is later replaced. The number-selected command does nothing until it is
 * replaced through its public setter.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.SearchResults;

namespace AsteriskCallManager
{
    public class ContactUserControlViewModel : ObservableObject, IContactControlViewModel
    {
        private PersonSearchResult _person;

        public DelegateParameterCommand<string> NumberSelectedCommand { get; set; }

        public ContactUserControlViewModel(PersonSearchResult person)
        {
            _person = person;
            Score = person.Score;
            NumberSelectedCommand = new DelegateParameterCommand<string>((num) =>
            {
                // Default to doing nothing
            });
        }

        public double Score { get; }

        public PersonSearchResult Person
        {
            get { return _person; }
            set
            {
                SetField(ref _person, value);
            }
        }
    }
}
