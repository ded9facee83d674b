// Stand-in for the FlexNet Operations (FNO) entitlement web-service client, namespace
// flexnet.entitlement: only the members that FnoConnection (FlexnetConnection, FlexnetManager) uses.
// FNO is a licence server that cannot be had here, so the service always refuses: every query
// answers with status FAILED and a reason, and returns no line items.
using System;
using System.Net;

namespace flexnet.entitlement
{
    public enum StatusType { SUCCESS, FAILED }

    public enum StateType { DEPLOYED, INACTIVE, ACTIVE, UNSTABLE, UNDEPLOYED, AUTHORIZED, UNKNOWN, FULFILLED }

    public enum simpleSearchType { EXACT }

    public enum DurationUnit { DAYS, WEEKS, MONTHS, YEARS }

    public class EntitlementOrderService
    {
        /// <summary>
        /// Url is only quoted in the refusal reason, and Credentials and PreAuthenticate are only
        /// stored. No request is ever sent, whereas a generated SOAP client of this kind posts each
        /// query to Url and passes the credentials with the HTTP request.
        /// </summary>
        public string Url { get; set; }
        public ICredentials Credentials { get; set; }
        public bool PreAuthenticate { get; set; }

        public searchEntitlementLineItemPropertiesResponseType getEntitlementLineItemPropertiesQuery(searchEntitlementLineItemPropertiesRequestType request)
        {
            return new searchEntitlementLineItemPropertiesResponseType { statusInfo = Refusal(request.queryParams) };
        }

        public searchActivatableItemResponseType getActivatableItemsQuery(searchActivatableItemRequestType request)
        {
            return new searchActivatableItemResponseType { statusInfo = Refusal(request.activatableItemSearchCriteria) };
        }

        private StatusInfoType Refusal(searchActivatableItemDataType criteria)
        {
            var id = criteria.activationId ?? criteria.lineItemParentLineItemId;
            return new StatusInfoType
            {
                status = StatusType.FAILED,
                reason = "no FlexNet Operations licence server at " + Url + ": query for '" + id?.value + "' refused"
            };
        }
    }

    public class StatusInfoType
    {
        public StatusType status;
        public string reason;
    }

    public class SimpleQueryType
    {
        public string value;
        public simpleSearchType searchType;
    }

    public class searchActivatableItemDataType
    {
        public SimpleQueryType activationId;
        public SimpleQueryType lineItemParentLineItemId;
    }

    public class searchEntitlementLineItemPropertiesRequestType
    {
        public string batchSize;
        public string pageNumber;
        public searchActivatableItemDataType queryParams;
        public entitlementLineItemResponseConfigRequestType entitlementLineItemResponseConfig;
    }

    public class searchActivatableItemRequestType
    {
        public string batchSize;
        public string pageNumber;
        public searchActivatableItemDataType activatableItemSearchCriteria;
    }

    /// <summary>Which fields a line-item answer carries; each flag is sent only with its *Specified flag.</summary>
    public class entitlementLineItemResponseConfigRequestType
    {
        public bool activationId, activationIdSpecified, entitlementIdSpecified;
        public bool entitlementState, entitlementStateSpecified, parentLineItem, parentLineItemSpecified;
        public bool product, productSpecified, partNumber, partNumberSpecified;
        public bool expirationDate, expirationDateSpecified, isPermanent, isPermanentSpecified;
        public bool numberOfCopies, numberOfCopiesSpecified, numberOfRemainingCopies, numberOfRemainingCopiesSpecified;
        public bool licenseTechnology, licenseTechnologySpecified, licenseModel, licenseModelSpecified;
        public bool term, termSpecified, state, stateSpecified, maintenance, maintenanceSpecified;
        public bool soldTo;
    }

    public class searchEntitlementLineItemPropertiesResponseType
    {
        public StatusInfoType statusInfo;
        public entitlementLineItemPropertiesType[] entitlementLineItem;
    }

    public class searchActivatableItemResponseType
    {
        public StatusInfoType statusInfo;
        public activatableItemDetailType[] activatableItem;
    }

    public class entitlementLineItemPropertiesType
    {
        public lineItemIdType activationId;
        public bool entitlementStateSpecified;
        public StateType entitlementState;
        public channelPartnerType[] channelPartners;
        public productType product;
        public partNumberType partNumber;
        public bool stateSpecified;
        public StateType state;
        public string numberOfCopies;
        public string numberOfRemainingCopies;
        public bool startDateSpecified;
        public DateTime startDate;
        public maintenanceLineItemType[] maintenanceLineItems;
        public bool isPermanentSpecified;
        public bool isPermanent;
        public bool expirationDateSpecified;
        public DateTime expirationDate;
        public DurationType term;
    }

    public class activatableItemDetailType
    {
        public bool entitlementStateSpecified;
        public StateType entitlementState;
        public channelPartnerType[] channelPartners;
        public entitlementLineItemDataType activatableItemData;
    }

    public class entitlementLineItemDataType
    {
        public productType product;
        public partNumberType partNumber;
        public bool stateSpecified;
        public StateType state;
        public bool isPermanentSpecified;
        public bool isPermanent;
        public bool expirationDateSpecified;
        public DateTime expirationDate;
        public DurationType term;
    }

    public class DurationType
    {
        public string numDuration;
        public DurationUnit durationUnit;
    }

    public class productType { public productKeysType primaryKeys; }
    public class productKeysType { public string name, version; }

    public class partNumberType { public partNumberKeysType primaryKeys; }
    public class partNumberKeysType { public string partId; }

    public class lineItemIdType { public lineItemKeysType primaryKeys; }
    public class lineItemKeysType { public string activationId; }

    public class channelPartnerType
    {
        public string tierName;
        public organizationUnitType organizationUnit;
    }
    public class organizationUnitType { public organizationUnitKeysType primaryKeys; }
    public class organizationUnitKeysType { public string name; }

    public class maintenanceLineItemType
    {
        public bool expirationDateSpecified;
        public DateTime expirationDate;
    }
}
