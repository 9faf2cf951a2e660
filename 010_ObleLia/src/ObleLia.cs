/*
 * Lets a call-manager host search two remote contact sources and resolve incoming caller IDs once
 * a user has signed in through an OAuth2 grant, mapping API records into phone-number, caller-ID
 * and insurance-policy results. Sign-in state lives in User. StartPlugin restores a saved refresh
 * token and validates an access token from the JwtTokenManager, and the first time User goes from
 * null to a principal the outbound caller-ID numbers are loaded. Contact searches and caller-ID
 * lookups return empty collections while User is null and swallow API errors. An
 * ExpiredRefreshTokenException routes to RefreshTokenExpired, which clears User on the WPF
 * dispatcher and prompts the user to sign in again.
 */
using System;
using System.Collections.ObjectModel;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerPluginAPI.SearchResults;
using ObleLia.Models;
using ObleLia.Model.Api2Client;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AsteriskCallManagerPluginAPI.Commands;
using ObleLia.Settings;

namespace ObleLia
{
    /// <summary>
    /// Built by the host with its AMI client and a GUI that may be null, so each notification path
    /// checks _asteriskCallManagerGui before showing anything.
    /// </summary>
    public class ObleLia : CallManagerPlugin
    {
        /// <summary>
        /// The constructor passes this same token manager to Api2Client, so a refresh token set or
        /// cleared here is the one both objects work from.
        /// </summary>
        private readonly JwtTokenManager _jwtTokenManager;
        private readonly IAsteriskCallManagerGUI? _asteriskCallManagerGui;
        private readonly Api2Client _api2Client;
        /// <summary>
        /// Backing field for User; the code here writes it only through the User setter, so the
        /// side effects there run on each change.
        /// </summary>
        private ClaimsPrincipal? _user;
        private SettingsUc SettingsUc { get; }
        private SettingsUCViewModel SettingsUcViewModel { get; }

        private ClaimsPrincipal? User
        {
            get => _user;
            // The null check runs before SetField, so outbound numbers load only on the
            // null-to-principal transition; swapping one principal for another does not reload
            // them. The fetch is started without awaiting, and clearing User to null empties the
            // outbound list and passes null on to the settings view model.
            set
            {
                if (_user == null && value != null)
                {
                    GetOutboundNumberGroupsAsync();
                }
                SetField(ref _user, value);
                SettingsUcViewModel.User = value;
                if (value == null) OutboundCallerIdNumbers.Clear();
            }
        }

        /// <summary>
        /// API calls finish on async continuations, and changing User touches the view model and
        /// the outbound collection, so the change is marshalled to the UI dispatcher with Invoke.
        /// The expiry notice appears only while a user is still set, so a second expiry report
        /// after User has been cleared adds no further notice.
        /// </summary>
        private void RefreshTokenExpired()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (User != null)
                {
                    ShowSessionExpiredNotification();
                }
                User = null;
            });
        }

        /// <summary>
        /// A failed revoke is ignored so that the local sign-out still completes when the server
        /// cannot be reached. The refresh token is cleared in memory and saved to disk as an empty
        /// string, which StartPlugin treats as no token because it tests with IsNullOrWhiteSpace.
        /// </summary>
        private async void Logout()
        {
            try
            {
                await _api2Client.RevokeToken();
            }
            catch (Exception)
            {
                // ignored
            }
            var authenticationSettings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
            _jwtTokenManager.ClearTokens();
            authenticationSettings.RefreshToken = "";
            await authenticationSettings.SaveToDiskAsync();
            User = null;
        }

        /// <summary>
        /// Shows the prompt only when nobody is signed in, a GUI exists and the persisted setting
        /// allows prompts. The notification is shown first and its view model attached afterwards;
        /// the local Close captures the returned guid so each command can cancel this particular
        /// notification.
        /// </summary>
        private async Task ShowSigninNotification()
        {
            var authenticationSettings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
            if (User == null && _asteriskCallManagerGui != null && authenticationSettings.ShowSignInNotifications)
            {
                var notification = new SigninUserControl();
                var guid = await _asteriskCallManagerGui.ShowNotificationAsync(notification);

                void Close()
                {
                    _asteriskCallManagerGui.CancelNotification(guid);
                }

                notification.DataContext = new SigninUserControlViewModel(
                    "Please sign in to access AMS 360 and LG Directory data")
                {
                    CloseCommand = new DelegateCommand(async () =>
                    {
                        Close();
                        // After the ten-minute snooze the method calls itself again, which
                        // re-checks User and the setting, so the prompt stays hidden if the user
                        // signed in or turned prompts off in the meantime.
                        await Task.Delay(TimeSpan.FromMinutes(10));
                        ShowSigninNotification();
                    }),
                    NeverShowCommand = new DelegateCommand(() =>
                    {
                        Close();
                        SetShowSignInNotificationsSetting(false);
                    }),
                    SigninCommand = new DelegateCommand(() =>
                    {
                        Close();
                        InitiateGrantFlow();
                    })
                };
            }
        }

        /// <summary>
        /// Unlike the sign-in prompt this does not test User on entry, since callers show it right
        /// after a session has ended. The snooze branch checks User == null itself before showing
        /// the notice again.
        /// </summary>
        private async void ShowSessionExpiredNotification()
        {
            var authenticationSettings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
            if (_asteriskCallManagerGui != null && authenticationSettings.ShowSignInNotifications)
            {
                var notification = new SigninUserControl();
                var guid = await _asteriskCallManagerGui.ShowNotificationAsync(notification);

                void Close()
                {
                    _asteriskCallManagerGui.CancelNotification(guid);
                }

                notification.DataContext = new SigninUserControlViewModel(
                    "Your session has expired. Please sign back in to access AMS 360 and LG Directory data")
                {
                    CloseCommand = new DelegateCommand(async () =>
                    {
                        Close();
                        await Task.Delay(TimeSpan.FromMinutes(10));
                        if (User == null) ShowSessionExpiredNotification();
                    }),
                    NeverShowCommand = new DelegateCommand(() =>
                    {
                        Close();
                        SetShowSignInNotificationsSetting(false);
                    }),
                    SigninCommand = new DelegateCommand(() =>
                    {
                        Close();
                        InitiateGrantFlow();
                    })
                };
            }
        }

        /// <summary>
        /// Any failure while requesting the access code is swallowed and leaves accessCode null,
        /// which falls through to the error notification. The same happens when ValidateToken
        /// returns null and User stays null; only a validated principal takes the success branch,
        /// which returns early and so skips the error notice.
        /// </summary>
        private async void InitiateGrantFlow()
        {
            string? accessCode = null;
            try
            {
                accessCode = await Oauth2Manager.RequestAccessCode();
            }
            catch (Exception)
            {
                // ignored
            }

            if (accessCode != null)
            {
                // The returned code is handed to the token manager as its refresh token and also
                // persisted, so StartPlugin can restore the session on the next start.
                _jwtTokenManager?.SetRefreshToken(accessCode);
                var authenticationSettings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
                authenticationSettings.RefreshToken = accessCode;
                await authenticationSettings.SaveToDiskAsync();
                var accessToken = _jwtTokenManager is not null ? await _jwtTokenManager.GetAccessTokenAsync() : null;
                User = _jwtTokenManager?.ValidateToken(accessToken);

                if (_asteriskCallManagerGui != null && User != null)
                {
                    _asteriskCallManagerGui.Activate();
                    var notification = new SignedInNotification();
                    var guid = await _asteriskCallManagerGui.ShowNotificationAsync(notification);
                    notification.DataContext = new SignedInNotificationViewModel(User);
                    // The success notice is removed by guid after 5000 ms; the error notice below
                    // stays until the user dismisses it.
                    await Task.Delay(5000);
                    _asteriskCallManagerGui.CancelNotification(guid);
                    return;
                }
            }

            if (_asteriskCallManagerGui != null)
            {
                _asteriskCallManagerGui.Activate();
                var notification = new DismissableNotification();
                var guid = await _asteriskCallManagerGui.ShowNotificationAsync(notification);
                // The dismiss callback closes over guid, so dismissing cancels only this error
                // notification.
                notification.DataContext = new DismissableNotificationViewModel(() =>
                    _asteriskCallManagerGui.CancelNotification(guid))
                {
                    Type = DismissableNotificationType.Error,
                    Text = "Sign in failed.  Please try again later."
                };
            }
        }

        /// <summary>
        /// Saves the flag to disk and copies it to the settings view model, so the settings screen
        /// shows the current value after a prompt's never-show button is used.
        /// </summary>
        private async void SetShowSignInNotificationsSetting(bool value)
        {
            var authenticationSettings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
            authenticationSettings.ShowSignInNotifications = value;
            await authenticationSettings.SaveToDiskAsync();
            SettingsUcViewModel.ShowSignInNotifications = value;
        }

        #region CallManagerPlugin Implementation

        /// <summary>
        /// The commands below are lambdas that run only when the user triggers them, so building
        /// the view model before the token manager and API client exist is fine. The settings view
        /// model is given to the control as its DataContext.
        /// </summary>
        public ObleLia(IAMIClient amiClient, IAsteriskCallManagerGUI? asteriskCallManagerGui) : base(amiClient,
            asteriskCallManagerGui)
        {
            SettingsUc = new SettingsUc();
            SettingsUcViewModel = new SettingsUCViewModel
            {
                CloseCommand = new DelegateCommand(() =>
                {
                    SettingsWindow?.Close();
                }),
                SignInCommand = new DelegateCommand(() =>
                {
                    InitiateGrantFlow();
                }),
                SignOutCommand = new DelegateCommand(() =>
                {
                    Logout();
                }),
                SaveSettingsCommand = new DelegateCommand(async () =>
                {
                    // Settings are reloaded from disk and only the notification flag and the four
                    // service fields are overwritten, so other saved values such as the refresh
                    // token are kept.
                    var authenticationSettings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
                    authenticationSettings.ShowSignInNotifications = SettingsUcViewModel?.ShowSignInNotifications ?? false;
                    authenticationSettings.ApiAddress = SettingsUcViewModel.ServiceSettings.ApiAddress;
                    authenticationSettings.AuthorizeAddress = SettingsUcViewModel.ServiceSettings.AuthorizeAddress;
                    authenticationSettings.TokenAddress = SettingsUcViewModel.ServiceSettings.TokenAddress;
                    authenticationSettings.TokenPublicKey = SettingsUcViewModel.ServiceSettings.TokenPublicKey;
                    await authenticationSettings.SaveToDiskAsync();
                    SettingsWindow?.Close();
                }),
                RefreshCallerIdCommand = new DelegateCommand(() =>
                {
                    GetOutboundNumberGroupsAsync();
                })
            };
            SettingsUc.DataContext = SettingsUcViewModel;
            IsEnabledByDefault = true;
            _jwtTokenManager = new JwtTokenManager();
            _api2Client = new Api2Client(_jwtTokenManager);
            _asteriskCallManagerGui = asteriskCallManagerGui;
        }

        /// <summary>
        /// Fixed metadata read by the host; the version is a literal string rather than one read
        /// from the assembly.
        /// </summary>
        public override string Name => "LGPlugin";
        public override string Version => "5.0";
        public override string Author => "Solvodor Group Enterprises";
        public override string FriendlyName => "ObleLia";
        public override string Description => "Allows the ACM Rolodex Search to search the Solvodor Group directory.";
        public override UserControl SettingsUserControl => SettingsUc;

        /// <summary>
        /// Builds a new list on each read, but it holds the same two static instances that
        /// SearchContactsAsync and LookupCallerId compare requests against with ==.
        /// </summary>
        public override List<PluginSearchSource> PluginSearchSources =>
            new() {LG_CONTACT_SEARCH_SOURCE, AMS_360_SEARCH_SOURCE};

        /// <summary>
        /// Parsing constant GUIDs gives each source the same identity on every start.
        /// </summary>
        private static readonly PluginSearchSource LG_CONTACT_SEARCH_SOURCE =
            new(Guid.Parse("8706d936-3b9f-471e-aaa7-14d99c78064c"), "LG Directory");

        private static readonly PluginSearchSource AMS_360_SEARCH_SOURCE =
            new(Guid.Parse("b0bd2350-13b1-4972-ab8a-1bd2c74f2b4c"), "AMS 360");

        /// <summary>
        /// The settings are pushed into the view model before any token work, so the settings
        /// screen is filled in even when sign-in fails. A blank refresh token shows the sign-in
        /// prompt and stops. Otherwise an access token is fetched and validated: a null principal
        /// shows the expired-session notice, and a valid one sets User, which starts the outbound
        /// number fetch.
        /// </summary>
        protected override async void StartPlugin()
        {
            var authenticationSettings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
            SettingsUcViewModel.ShowSignInNotifications = authenticationSettings.ShowSignInNotifications;
            SettingsUcViewModel.ServiceSettings = authenticationSettings;
            _jwtTokenManager.SetRefreshToken(authenticationSettings.RefreshToken ?? "");
            if (string.IsNullOrWhiteSpace(authenticationSettings.RefreshToken))
            {
                await ShowSigninNotification();
                return;
            }

            var principal =
                _jwtTokenManager.ValidateToken(await _jwtTokenManager.GetAccessTokenAsync());
            if (principal == null)
            {
                ShowSessionExpiredNotification();
            }
            else
            {
                User = principal;
            }
        }

        protected override void StopPlugin()
        {
        }

        /// <summary>
        /// A request for any source other than the two static ones also yields an empty list.
        /// </summary>
        public override async Task<IEnumerable<ISearchResult>> SearchContactsAsync(string searchString,
            PluginSearchSource requestedSearchSource, CancellationToken cancellationToken = default)
        {
            if (User == null)
            {
                return new List<ISearchResult>();
            }

            if (requestedSearchSource == LG_CONTACT_SEARCH_SOURCE)
            {
                return await SearchLgDirectory(searchString, cancellationToken);
            }

            return requestedSearchSource == AMS_360_SEARCH_SOURCE
                ? await SearchAms360(searchString, cancellationToken)
                : new List<ISearchResult>();
        }

        /// <summary>
        /// Each employee becomes a person result. Home, mobile and work numbers are kept only when
        /// they are non-blank and longer than nine characters, with ranks 5, 4 and 2. The picture
        /// address comes from GetPhotoUrl(PersonId).
        /// </summary>
        private async Task<List<PersonSearchResult>> SearchLgDirectory(string searchString,
            CancellationToken cancellationToken)
        {
            try
            {
                var employeeSearch = await _api2Client.EmployeeSearch(searchString, cancellationToken);

                return employeeSearch.Select(o =>
                {
                    var phoneNumbers = new ObservableCollectionEx<PhoneNumber>();
                    var homePhone = o.HomePhone;
                    // The length test drops short values: a 10-character number is kept, while an
                    // 8-character one such as "555-0199" is skipped.
                    if (!string.IsNullOrWhiteSpace(homePhone) && homePhone.Length > 9)
                        phoneNumbers.Add(new PhoneNumber
                        {
                            Number = homePhone,
                            SubTitle = "Home",
                            Type = "Home",
                            Rank = 5
                        });
                    var mobilePhone = o.MobilePhone;
                    if (!string.IsNullOrWhiteSpace(mobilePhone) && mobilePhone.Length > 9)
                        phoneNumbers.Add(new PhoneNumber
                        {
                            Number = mobilePhone,
                            SubTitle = "Mobile",
                            Type = "Mobile",
                            Rank = 4
                        });
                    var workPhone = o.WorkPhone;
                    if (!string.IsNullOrWhiteSpace(workPhone) && workPhone.Length > 9)
                        phoneNumbers.Add(new PhoneNumber
                        {
                            Number = workPhone,
                            SubTitle = "Work",
                            Type = "Work",
                            Rank = 2
                        });
                    var result = new PersonSearchResult
                        {
                            Title = o.Title,
                            PhoneNumbers = phoneNumbers,
                            Extension = o.Extension,
                            Company = (o.CompanyName),
                            Firstname = o.FirstName,
                            Lastname = o.LastName,
                            PictureUri = GetPhotoUrl(o.PersonId)
                        }
                        ;
                    // A non-null extension is inserted at index 0 with no rank or subtitle, so it
                    // is listed first. For example, work "5550100200" plus extension "214" gives
                    // [Extension 214, Work]. The extension is checked only for null, so a blank
                    // extension is still inserted.
                    if (o.Extension != null)
                    {
                        result.PhoneNumbers.Insert(0, new PhoneNumber
                        {
                            Number = o.Extension,
                            Type = "Extension",
                        });
                    }

                    return result;
                }).
                    ToList();
            }
            catch (ExpiredRefreshTokenException)
            {
                RefreshTokenExpired();
            }
            catch (Exception)
            {
                // ignored
            }

            return new List<PersonSearchResult>();
        }

        /// <summary>
        /// Maps client records from the second source using five phone fields with ranks Work 1,
        /// Home 2, OtherPhone 3, MarinePhone 4 and Pager 5. Both the marine and the other number
        /// get the label "Other". These results carry an agency name but no extension or picture.
        /// An exception while mapping any record discards the whole result, not just that record.
        /// </summary>
        private async Task<ObservableCollection<PersonSearchResult>> SearchAms360(string searchString,
            CancellationToken cancellationToken)
        {
            try
            {
                return ((await _api2Client.Ams360ClientSearch(searchString, cancellationToken)).Select(o =>
                {
                    var phoneNumbers = new ObservableCollectionEx<PhoneNumber>();
                    if (!string.IsNullOrWhiteSpace(o.HomePhone) && o.HomePhone.Length > 9)
                        phoneNumbers.Add(new PhoneNumber
                        {
                            Number = o.HomePhone,
                            SubTitle = "Home",
                            Type = "Home",
                            Rank = 2
                        });
                    if (!string.IsNullOrWhiteSpace(o.MarinePhone) && o.MarinePhone.Length > 9)
                        phoneNumbers.Add(new PhoneNumber
                        {
                            Number = o.MarinePhone,
                            SubTitle = "Other",
                            Type = "Other",
                            Rank = 4
                        });
                    if (!string.IsNullOrWhiteSpace(o.WorkPhone) && o.WorkPhone.Length > 9)
                        phoneNumbers.Add(new PhoneNumber
                        {
                            Number = o.WorkPhone,
                            SubTitle = "Work",
                            Type = "Work",
                            Rank = 1
                        });
                    if (!string.IsNullOrWhiteSpace(o.OtherPhone) && o.OtherPhone.Length > 9)
                        phoneNumbers.Add(new PhoneNumber
                        {
                            Number = o.OtherPhone,
                            SubTitle = "Other",
                            Type = "Other",
                            Rank = 3
                        });
                    if (!string.IsNullOrWhiteSpace(o.PagerPhone) && o.PagerPhone.Length > 9)
                        phoneNumbers.Add(new PhoneNumber
                        {
                            Number = o.PagerPhone,
                            SubTitle = "Pager",
                            Type = "Pager",
                            Rank = 5
                        });
                    return new PersonSearchResult
                    {
                        Title = o.Title,
                        PhoneNumbers = phoneNumbers,
                        Company =
                        (o.CompanyName),
                        Firstname = o.FirstName,
                        Lastname = o.LastName,
                        Agency = o.AgencyName
                    };
                }).ToObservableCollection());
            }
            catch (ExpiredRefreshTokenException)
            {
                RefreshTokenExpired();
            }
            catch (Exception)
            {
                // ignored
            }

            return new ObservableCollection<PersonSearchResult>();
        }

        /// <summary>
        /// Puts personId into a fixed address template; no request is made here, so the address is
        /// not checked to exist.
        /// </summary>
        private static string GetPhotoUrl(long personId)
        {
            return $"https://cdn.solvodor.example/user-{personId}-32.jpeg";
        }

        /// <summary>
        /// The two sources use different minimum lengths. The directory accepts anything longer
        /// than one character, so "12" is looked up but "7" is not. The other source needs at least
        /// ten characters, matching the phone filter used in its search.
        /// </summary>
        public override async Task<ObservableCollection<CallerIdLookupResult>> LookupCallerId(string callerIdnum,
            PluginSearchSource requestedSearchSource)
        {
            if (User == null) return new ObservableCollection<CallerIdLookupResult>();

            if (requestedSearchSource == LG_CONTACT_SEARCH_SOURCE && callerIdnum.Length > 1)
            {
                return await CallerIdLookupLGDirectory(callerIdnum);
            }

            if (requestedSearchSource == AMS_360_SEARCH_SOURCE && callerIdnum.Length > 9)
            {
                return await CallerIdLookupAms360(callerIdnum);
            }

            return new ObservableCollection<CallerIdLookupResult>();
        }

        /// <summary>
        /// The name is joined with a space and trimmed, so a missing part leaves no stray space:
        /// FirstName null and LastName "Doe" gives " Doe", which becomes "Doe". The profile link is
        /// built from PersonId in the same way as the picture address.
        /// </summary>
        private async Task<ObservableCollection<CallerIdLookupResult>> CallerIdLookupLGDirectory(string callerIdnum)
        {
            try
            {
                return (await _api2Client.CallerIdLookupLgDirectory(callerIdnum))
                    .Select(o =>
                    {
                        return new CallerIdLookupResult
                        {
                            Name = (o.FirstName + " " + o.LastName).Trim(),
                            PictureUri = GetPhotoUrl(o.PersonId),
                            City = o.City,
                            State = o.State,
                            Company = (o.CompanyName),
                            Street1 = o.Street1,
                            Title = o.Title,
                            Zip = o.Zip,
                            Email = o.Email
                            ,
                            ProfileUri =
                                $"https://home.solvodor.example/profile/{o.PersonId}/"
                        };
                    }).ToObservableCollection();
            }
            catch (ExpiredRefreshTokenException)
            {
                RefreshTokenExpired();
            }
            catch (Exception)
            {
                // ignored
            }

            return new ObservableCollection<CallerIdLookupResult>();
        }

        /// <summary>
        /// Each policy keeps its raw Type as LineOfCoverage and gets a category from DetermineType.
        /// ExpirationDate?.Date drops the time of day, and IsSuspended becomes the text "Open
        /// suspense" or null. If mapping any record or policy throws, the catch returns an empty
        /// collection for the whole lookup.
        /// </summary>
        private async Task<ObservableCollection<CallerIdLookupResult>> CallerIdLookupAms360(string callerIdnum)
        {
            try
            {
                return (await _api2Client.CallerIdLookupAms360(callerIdnum))
                    .Select(o =>
                    {
                        return new CallerIdLookupResult
                        {
                            Name = (o.FirstName + " " + o.LastName).Trim(),
                            City = o.City,
                            State = o.State,
                            Company = (o.CompanyName),
                            Street1 = o.Street1,
                            Title = o.Title,
                            Zip = o.Zip,
                            Email = o.Email,
                            InsurancePolicies = o.Policies.Select(p => new InsurancePolicy
                            {
                                ExpirationDate = p.ExpirationDate?.Date,
                                SuspenseStatus = p.IsSuspended ? "Open suspense" : null,
                                Type = DetermineType(p.Type),
                                LineOfCoverage = p.Type,
                                PolicyNumber = p.PolicyNumber,
                                PolicyUri = p.PolicyUrl,
                                Title = p.Title
                            }).ToObservableCollection()
                        };
                    }).ToObservableCollection();
            }
            catch (ExpiredRefreshTokenException)
            {
                RefreshTokenExpired();
            }
            catch (Exception)
            {
                // ignored
            }

            return new ObservableCollection<CallerIdLookupResult>();
        }

        /// <summary>
        /// Uses case-insensitive substring tests and returns null for null input or when nothing
        /// matches. For example, "Commercial General Liability" gives Liability, and "Marine
        /// Liability" also gives Liability because Liability is tested before Marine.
        /// </summary>
        private static InsurancePolicyType? DetermineType(string? type)
        {
            if (type == null) return null;
            if (type.Contains("BOP", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.BusinessOwners;
            if (type.Contains("Compensation", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.WorkersCompensation;
            if (type.Contains("Homeowners", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.Home;
            if (type.Contains("Monoline", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.Monoline;
            if (type.Contains("Package", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.Package;
            if (type.Contains("Surety", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.Bond;
            if (type.Contains("Liability", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.Liability;
            if (type.Contains("Fire", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.CommercialProperty;
            if (type.Contains("Motorcycle", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.Motorcycle;
            if (type.Contains("Watercraft", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("Boat", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("Marine", StringComparison.InvariantCultureIgnoreCase)) return InsurancePolicyType.Marine;
            // The first match wins, so the order of these checks matters. "Homeowners Package"
            // maps to Home because Homeowners is tested before Package. Auto only counts when
            // Personal or Private (personal auto) or Business (business auto) also appears.
            if (type.Contains("Auto", StringComparison.InvariantCultureIgnoreCase) && (type.Contains("Personal", StringComparison.InvariantCultureIgnoreCase) || type.Contains("Private", StringComparison.InvariantCultureIgnoreCase))) return InsurancePolicyType.PersonalAuto;
            // "Business Auto Policy" skips the rule above because it has neither Personal nor
            // Private, and lands here as BusinessAuto; a bare "Auto" with no qualifier returns
            // null.
            if (type.Contains("Auto", StringComparison.InvariantCultureIgnoreCase) && (type.Contains("Business", StringComparison.InvariantCultureIgnoreCase) || type.Contains("Private", StringComparison.InvariantCultureIgnoreCase))) return InsurancePolicyType.BusinessAuto;
            return null;
        }

        /// <summary>
        /// Clears the list before fetching, so a failed or expired fetch leaves it empty rather
        /// than holding numbers from an earlier session. Each API record is copied into a new
        /// OutboundCallerIdNumber holding only its name and number. This runs from the User setter
        /// without being awaited and from the settings refresh command.
        /// </summary>
        public async Task GetOutboundNumberGroupsAsync()
        {
            OutboundCallerIdNumbers.Clear();
            try
            {
                var outBoundIds = await _api2Client.LookupOutBoundIds();
                foreach (var outboundCallerId in outBoundIds)
                {
                    OutboundCallerIdNumbers.Add(new OutboundCallerIdNumber
                        {Name = outboundCallerId.Name, Number = outboundCallerId.Number});
                }
            }
            catch (ExpiredRefreshTokenException)
            {
                RefreshTokenExpired();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion
    }
}
