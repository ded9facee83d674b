// Stand-in for the FlexNet Operations (FNO) user and organization web-service client, namespace
// flexnet.userorg: only the members that FnoConnection (FlexnetConnection, Organization) uses.
// FNO is a licence server that cannot be had here, so the service always refuses: every query
// answers with status FAILED and a reason, and returns no organizations.
using System.Net;

namespace flexnet.userorg
{
    public enum StatusType { SUCCESS, FAILED }

    public enum simpleSearchType { EXACT }

    public class UserOrgHierarchyService
    {
        public string Url { get; set; }
        public ICredentials Credentials { get; set; }
        public bool PreAuthenticate { get; set; }

        public getOrganizationsQueryResponseType getOrganizationsQuery(getOrganizationsQueryRequestType request)
        {
            return new getOrganizationsQueryResponseType
            {
                statusInfo = new StatusInfoType
                {
                    status = StatusType.FAILED,
                    reason = "no FlexNet Operations licence server at " + Url + ": query for '" + request.queryParams?.orgName?.value + "' refused"
                }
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

    public class getOrganizationsQueryRequestType
    {
        public string batchSize;
        public string pageNumber;
        public organizationQueryParametersType queryParams;
    }

    public class organizationQueryParametersType
    {
        public SimpleQueryType orgName;
        public bool onlyRootOrgs;
    }

    public class getOrganizationsQueryResponseType
    {
        public StatusInfoType statusInfo;
        public organizationDetailDataType[] responseData;
    }

    public class organizationDetailDataType
    {
        public string displayName;
        public addressType address;
    }

    public class addressType { public string country; }
}
