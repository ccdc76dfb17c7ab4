/*
 * Lets callers subscribe to completion notifications for the asynchronous operations of a SOAP
 * HTTP client to an infrastructure web service. Each public event is paired with a private
 * delegate field of the same handler type. The event's add and remove accessors do nothing more
 * than combine a subscriber into that field or strip it out. The fields are the only state here,
 * and whatever invokes a field sees the handler list as it stands at that moment.
 */
namespace HotFixCommonWorkSpace.SolreVo {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class InfrastructureService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Each of these fields starts as null and stays null until a handler is added, so invoking
        /// one while no one has subscribed throws a NullReferenceException; raising it needs a null
        /// check first.
        /// </summary>
        private ReadRegistryValueCompletedEventHandler ReadRegistryValueCompletedEvent;

        private UpdateUserPersonalizationCompletedEventHandler UpdateUserPersonalizationCompletedEvent;

        /// <summary>
        /// The numbered variant has its own handler type and field, so subscribing to
        /// UpdateUserPersonalizationCompleted does not deliver completions routed through
        /// UpdateUserPersonalization1CompletedEvent, and the reverse holds too.
        /// </summary>
        private UpdateUserPersonalization1CompletedEventHandler UpdateUserPersonalization1CompletedEvent;

        private UpdateUserPersonalizationForControlCompletedEventHandler UpdateUserPersonalizationForControlCompletedEvent;

        private GetUserPersonalizationCompletedEventHandler GetUserPersonalizationCompletedEvent;

        private GetUserPersonalization1CompletedEventHandler GetUserPersonalization1CompletedEvent;

        private GetUserPersonalizationForControlCompletedEventHandler GetUserPersonalizationForControlCompletedEvent;

        /// <summary>
        /// The authorization fields below are independent of one another, so a handler added for
        /// adding entries is not called when delete, update or read-all completions are raised
        /// through their own fields.
        /// </summary>
        private AddAuthorizationEntriesCompletedEventHandler AddAuthorizationEntriesCompletedEvent;

        private DeleteAuthorizationEntriesCompletedEventHandler DeleteAuthorizationEntriesCompletedEvent;

        private UpdateAuthorizationEntriesCompletedEventHandler UpdateAuthorizationEntriesCompletedEvent;

        private ReadAllAuthorizationEntriesCompletedEventHandler ReadAllAuthorizationEntriesCompletedEvent;

        private CreateSolutionPageCompletedEventHandler CreateSolutionPageCompletedEvent;

        private DeleteSolutionPagesCompletedEventHandler DeleteSolutionPagesCompletedEvent;

        private GetSolutionPageCompletedEventHandler GetSolutionPageCompletedEvent;

        private SaveVersionCompletedEventHandler SaveVersionCompletedEvent;

        private DeleteVersionCompletedEventHandler DeleteVersionCompletedEvent;

        private GetVersionDetailsCompletedEventHandler GetVersionDetailsCompletedEvent;

        private CreateSandboxCompletedEventHandler CreateSandboxCompletedEvent;

        private UpdateSandboxCompletedEventHandler UpdateSandboxCompletedEvent;

        private AbortSandboxCompletedEventHandler AbortSandboxCompletedEvent;

        private SetObjectIDSeriesCompletedEventHandler SetObjectIDSeriesCompletedEvent;

        /// <summary>
        /// GetNextIDInSeries and GetNextIDInSeriesByID keep separate fields, so a caller using both
        /// lookups must subscribe to both events.
        /// </summary>
        private GetNextIDInSeriesCompletedEventHandler GetNextIDInSeriesCompletedEvent;

        private GetNextIDInSeriesByIDCompletedEventHandler GetNextIDInSeriesByIDCompletedEvent;

        private DeleteObjectIDSeriesCompletedEventHandler DeleteObjectIDSeriesCompletedEvent;

        private RegisterUserAndStampNotificationCompletedEventHandler RegisterUserAndStampNotificationCompletedEvent;

        private IsDataTransferConfigurationExistCompletedEventHandler IsDataTransferConfigurationExistCompletedEvent;

        /// <remarks/>
        public event ReadRegistryValueCompletedEventHandler ReadRegistryValueCompleted {
            // The compound assignment combines delegates, so adding the same handler twice puts it
            // in the invocation list twice, and it then runs twice per completion; adding null
            // leaves the field unchanged.
            add { ReadRegistryValueCompletedEvent += value; }
            // Removal takes out only the last matching occurrence: with h1, h2, h1 added in that
            // order, removing h1 leaves h1, h2. Removing a handler that was never added changes
            // nothing and throws nothing, and removing the only remaining handler sets the field
            // back to null.
            remove { ReadRegistryValueCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event UpdateUserPersonalizationCompletedEventHandler UpdateUserPersonalizationCompleted {
            // Every accessor pair below follows the same pattern, and each backing field is named
            // as its event plus the suffix Event, so renaming an event means renaming its field
            // and both accessor bodies together.
            add { UpdateUserPersonalizationCompletedEvent += value; }
            remove { UpdateUserPersonalizationCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event UpdateUserPersonalization1CompletedEventHandler UpdateUserPersonalization1Completed {
            add { UpdateUserPersonalization1CompletedEvent += value; }
            remove { UpdateUserPersonalization1CompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event UpdateUserPersonalizationForControlCompletedEventHandler UpdateUserPersonalizationForControlCompleted {
            add { UpdateUserPersonalizationForControlCompletedEvent += value; }
            remove { UpdateUserPersonalizationForControlCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event GetUserPersonalizationCompletedEventHandler GetUserPersonalizationCompleted {
            // Subscribers live in the field rather than in the event, so code in this class can
            // assign the field directly, which replaces or clears every subscriber at once without
            // going through remove.
            add { GetUserPersonalizationCompletedEvent += value; }
            remove { GetUserPersonalizationCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event GetUserPersonalization1CompletedEventHandler GetUserPersonalization1Completed {
            add { GetUserPersonalization1CompletedEvent += value; }
            remove { GetUserPersonalization1CompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event GetUserPersonalizationForControlCompletedEventHandler GetUserPersonalizationForControlCompleted {
            add { GetUserPersonalizationForControlCompletedEvent += value; }
            remove { GetUserPersonalizationForControlCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event AddAuthorizationEntriesCompletedEventHandler AddAuthorizationEntriesCompleted {
            add { AddAuthorizationEntriesCompletedEvent += value; }
            remove { AddAuthorizationEntriesCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event DeleteAuthorizationEntriesCompletedEventHandler DeleteAuthorizationEntriesCompleted {
            add { DeleteAuthorizationEntriesCompletedEvent += value; }
            remove { DeleteAuthorizationEntriesCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event UpdateAuthorizationEntriesCompletedEventHandler UpdateAuthorizationEntriesCompleted {
            add { UpdateAuthorizationEntriesCompletedEvent += value; }
            remove { UpdateAuthorizationEntriesCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event ReadAllAuthorizationEntriesCompletedEventHandler ReadAllAuthorizationEntriesCompleted {
            add { ReadAllAuthorizationEntriesCompletedEvent += value; }
            remove { ReadAllAuthorizationEntriesCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event CreateSolutionPageCompletedEventHandler CreateSolutionPageCompleted {
            // Handlers run in the order they were added, because a combined delegate invokes its
            // list front to back, so a subscriber that must run after another has to be added
            // later.
            add { CreateSolutionPageCompletedEvent += value; }
            remove { CreateSolutionPageCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event DeleteSolutionPagesCompletedEventHandler DeleteSolutionPagesCompleted {
            add { DeleteSolutionPagesCompletedEvent += value; }
            remove { DeleteSolutionPagesCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event GetSolutionPageCompletedEventHandler GetSolutionPageCompleted {
            add { GetSolutionPageCompletedEvent += value; }
            remove { GetSolutionPageCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event SaveVersionCompletedEventHandler SaveVersionCompleted {
            // Removal succeeds only when the same delegate or an equal one is passed; a second
            // lambda written with the same body is a different delegate, and removing it silently
            // leaves the original in place.
            add { SaveVersionCompletedEvent += value; }
            remove { SaveVersionCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event DeleteVersionCompletedEventHandler DeleteVersionCompleted {
            add { DeleteVersionCompletedEvent += value; }
            remove { DeleteVersionCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event GetVersionDetailsCompletedEventHandler GetVersionDetailsCompleted {
            add { GetVersionDetailsCompletedEvent += value; }
            remove { GetVersionDetailsCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event CreateSandboxCompletedEventHandler CreateSandboxCompleted {
            add { CreateSandboxCompletedEvent += value; }
            remove { CreateSandboxCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event UpdateSandboxCompletedEventHandler UpdateSandboxCompleted {
            add { UpdateSandboxCompletedEvent += value; }
            remove { UpdateSandboxCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event AbortSandboxCompletedEventHandler AbortSandboxCompleted {
            // If one handler throws while the combined delegate is invoked, the handlers after it
            // in the list are not called, and the exception propagates to the invoking code.
            add { AbortSandboxCompletedEvent += value; }
            remove { AbortSandboxCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event SetObjectIDSeriesCompletedEventHandler SetObjectIDSeriesCompleted {
            add { SetObjectIDSeriesCompletedEvent += value; }
            remove { SetObjectIDSeriesCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event GetNextIDInSeriesCompletedEventHandler GetNextIDInSeriesCompleted {
            add { GetNextIDInSeriesCompletedEvent += value; }
            remove { GetNextIDInSeriesCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event GetNextIDInSeriesByIDCompletedEventHandler GetNextIDInSeriesByIDCompleted {
            add { GetNextIDInSeriesByIDCompletedEvent += value; }
            remove { GetNextIDInSeriesByIDCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event DeleteObjectIDSeriesCompletedEventHandler DeleteObjectIDSeriesCompleted {
            add { DeleteObjectIDSeriesCompletedEvent += value; }
            remove { DeleteObjectIDSeriesCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event RegisterUserAndStampNotificationCompletedEventHandler RegisterUserAndStampNotificationCompleted {
            // Nothing here records whether a completion has already happened, so a handler added
            // after a notification was raised does not receive that earlier one.
            add { RegisterUserAndStampNotificationCompletedEvent += value; }
            remove { RegisterUserAndStampNotificationCompletedEvent -= value; }
        }
        
        /// <remarks/>
        public event IsDataTransferConfigurationExistCompletedEventHandler IsDataTransferConfigurationExistCompleted {
            // A subscriber that is an instance method keeps its object reachable for as long as
            // the delegate stays in this field, so a long-lived client should remove handlers once
            // their subscriber is done.
            add { IsDataTransferConfigurationExistCompletedEvent += value; }
            remove { IsDataTransferConfigurationExistCompletedEvent -= value; }
        }
    }
}
