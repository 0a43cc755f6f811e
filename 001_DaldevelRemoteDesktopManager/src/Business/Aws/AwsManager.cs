/*
 * Wraps Amazon EC2 calls and turns EC2 instances into saved or one-off remote connections. Each
 * API method builds a new AmazonEC2Client from an AwsApiCallInfo and blocks on the async call.
 * Failure is reported as a null, false or empty result. The out AwsErrorInfo is filled only when
 * ManageException sees an AmazonEC2Exception; other exceptions are just logged.
 * GetRunningInstances normalises each instance's state code and platform, and
 * GetRunningInstancesWrapped then turns them into AwsInstance objects. CreateConnection and
 * QuickConnect read the platform and addresses of those objects to choose SSH or RDP and a host,
 * and no client or other state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Amazon.EC2;
using Amazon.S3;
using Daldevel.RemoteDesktopManager.Business;
using Amazon.EC2.Model;
using Daldevel.RemoteDesktopManager.Resources;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business.Logs;
using Amazon;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Aws
{
    /// <summary>
    /// Stateless static facade: every method takes its credentials and region as arguments, so
    /// calls can be made in any order and nothing carries over from one call to the next.
    /// </summary>
    public static class AwsManager
    {
        /// <summary>
        /// Holds the fields of an AmazonEC2Exception as plain values, so callers can report an EC2
        /// error without handling the SDK exception itself.
        /// </summary>
        public class AwsErrorInfo
        {
            public string ErrorCode { get; set; }
            public string ErrorType { get; set; }
            public string Message { get; set; }
            public string RequestId { get; set; }
            public HttpStatusCode StatusCode { get; set; }

            /// <summary>
            /// ErrorType is an SDK enum and is stored by its name through ToString; the other
            /// fields are copied across as they are.
            /// </summary>
            public static AwsErrorInfo CreateFromAmazonEC2Exception(AmazonEC2Exception amazonEc2Exception)
            {
                return new AwsErrorInfo()
                {
                    ErrorCode = amazonEc2Exception.ErrorCode,
                    ErrorType = amazonEc2Exception.ErrorType.ToString(),
                    Message = amazonEc2Exception.Message,
                    RequestId = amazonEc2Exception.RequestId,
                    StatusCode = amazonEc2Exception.StatusCode,
                };
            }
        }

        /// <summary>
        /// Credentials and region for one call; each API method creates a fresh client from exactly
        /// these three values.
        /// </summary>
        public class AwsApiCallInfo
        {
            public string AccessKeyId { get; set; }
            public RegionEndpoint Endpoint { get; set; }
            public string SecretAccessKey { get; set; }
        }

        /// <summary>
        /// All values lie in 0..255, the range FixInstanceState leaves in an instance's State.Code.
        /// </summary>
        public enum MyInstanceState
        {
            Pending = 0,
            Running = 16,
            ShuttingDown = 32,
            Terminated = 48,
            Stopping = 64,
            Stopped = 80
        }

        /// <summary>
        /// Sends the caller's request as built and returns nothing, so a null awsErrorInfo covers
        /// both success and a non-EC2 failure, which is only logged.
        /// </summary>
        public static void AuthorizeSecurityGroupEgress(AwsApiCallInfo awsApiCallInfo, AuthorizeSecurityGroupEgressRequest authorizeSecurityGroupEgressRequest, List<IpPermission> ippermissions, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                // GetAwaiter().GetResult() blocks the calling thread and rethrows the task's own
                // exception rather than an AggregateException, which is what lets the
                // AmazonEC2Exception handler below catch it.
                new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint).AuthorizeSecurityGroupEgressAsync(authorizeSecurityGroupEgressRequest).GetAwaiter().GetResult();
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
            }
        }

        /// <summary>
        /// Same contract as the egress call: the out value is set only for an AmazonEC2Exception,
        /// and any other exception is logged and swallowed.
        /// </summary>
        public static void AuthorizeSecurityGroupIngress(AwsApiCallInfo awsApiCallInfo, AuthorizeSecurityGroupIngressRequest authorizeSecurityGroupIngressRequest, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint).AuthorizeSecurityGroupIngressAsync(authorizeSecurityGroupIngressRequest).GetAwaiter().GetResult();
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
            }
        }

        /// <summary>
        /// Builds a persistent connection for an instance, chooses its host, and adds it to the
        /// connection list, saving, refreshing and selecting it; returning early adds nothing.
        /// </summary>
        public static void CreateConnection(AwsInstance awsInstance)
        {
            // RDP is the default. An empty or "linux" platform switches to SSH; these and null get
            // full SSH settings below, and any other non-"windows" value aborts before anything is
            // added.
            ConnectionType connectionType = ConnectionType.RDPConfigured;
            switch (awsInstance.Platform)
            {
                case "":
                case "linux":
                    connectionType = ConnectionType.PuttySSHShell;
                    break;
            }

            // For a null platform this creates an RDP connection instance, and the switch below
            // then overwrites its type with SSH.
            Connection connection = ConnectionService.CreateConnectionInstance(connectionType, withProperties: true);

            switch (awsInstance.Platform)
            {
                // A null, empty or "linux" platform is treated as Linux: SSH on port 22 with the
                // "ec2-user" login, set both on the connection and in its Putty settings.
                case null:
                case "":
                case "linux":
                    connection.ConnectionType = ConnectionType.PuttySSHShell;
                    connection.SubMode = (int)PuttyMode.SSH;
                    connection.HostPort = 22;
                    connection.HostUserName = "ec2-user";
                    connection.Putty.LoginName = "ec2-user";
                    break;

                default:
                    // The comparison ignores case, so "Windows" keeps the RDP defaults. The first
                    // switch is case-sensitive, though, so a value such as "Linux" reaches this
                    // branch, fails the comparison and aborts.
                    if (string.Compare(awsInstance.Platform, "windows", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        LogService.LogSilentError("Received unknown platform from AWS EC2");
                        return;
                    }
                    break;
            }

            // Candidates are collected in a fixed order: public DNS, private DNS, public IP,
            // private IP. Blank values are skipped.
            List<KeyValuePair<AwsHostType, string>> dnsNames = new List<KeyValuePair<AwsHostType, string>>();
            if (!string.IsNullOrEmpty(awsInstance.PublicDnsName))
                dnsNames.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PublicDns, awsInstance.PublicDnsName));
            if (!string.IsNullOrEmpty(awsInstance.PrivateDnsName))
                dnsNames.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PrivateDns, awsInstance.PrivateDnsName));
            if (!string.IsNullOrEmpty(awsInstance.IpAddress))
                dnsNames.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PublicIp, awsInstance.IpAddress));
            if (!string.IsNullOrEmpty(awsInstance.PrivateIpAddress))
                dnsNames.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PrivateIp, awsInstance.PrivateIpAddress));

            string selectedHost = string.Empty;
            // With exactly one candidate, for example only a private IP, that value is used
            // without a dialog. With two or more the user picks one, and with none the host stays
            // an empty string.
            if (dnsNames.Count > 0)
            {
                if (dnsNames.Count > 1)
                {
                    var result = UIService.ShowAwsCreateConnectionOptions(dnsNames);
                    // Cancelling the choice leaves the connection list untouched, because nothing
                    // has been added yet.
                    if (result.Canceled)
                        return;

                    selectedHost = result.SelectedHost;
                }
                else
                    selectedHost = dnsNames[0].Value;
            }

            connection.Host = selectedHost;
            // NameOrDnsName supplies the display name whatever host was chosen.
            connection.Name = awsInstance.NameOrDnsName;
            connection.OpenEmbedded = true;

            ActionService.AddConnection(connection, saveThenRefresh: true, automaticallySelect: true);
        }

        /// <summary>
        /// Creates the key pair through the other overload and writes the returned key material to
        /// fileName, creating or overwriting the file. It returns true only after the write
        /// succeeds.
        /// </summary>
        public static bool CreateKeyPair(AwsApiCallInfo awsApiCallInfo, string keyName, string fileName, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                string keyMaterial;
                // awsErrorInfo is filled by the inner overload, so an EC2 error surfaces here
                // unchanged while false is returned.
                if (CreateKeyPair(awsApiCallInfo, keyName, out keyMaterial, out awsErrorInfo))
                {
                    using(StreamWriter streamWriter = new StreamWriter(fileName) )
                    {
                        streamWriter.Write(keyMaterial);
                        // Returning inside the using block still disposes the writer, which
                        // flushes and closes the file before the caller sees true.
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// keyMaterial stays null on every failure path; it is set only from a successful response.
        /// </summary>
        public static bool CreateKeyPair(AwsApiCallInfo awsApiCallInfo, string keyName, out string keyMaterial, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            keyMaterial = null;
            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                CreateKeyPairRequest createKeyPairRequest = new CreateKeyPairRequest();
                createKeyPairRequest.KeyName = keyName;

                CreateKeyPairResponse createKeyPairResponse  = amazonEC2Client.CreateKeyPairAsync(createKeyPairRequest).GetAwaiter().GetResult();

                // Key material is available only from this create response, so it has to be taken
                // now.
                keyMaterial = createKeyPairResponse.KeyPair.KeyMaterial;

                return true;
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return false;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return false;
            }
        }

        /// <summary>
        /// Returns the new group's id, or null on failure, with awsErrorInfo set only for EC2
        /// errors.
        /// </summary>
        public static string CreateSecurityGroup(AwsApiCallInfo awsApiCallInfo, string securityGroupName, string securityGroupDescription, string vpcId, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                CreateSecurityGroupRequest createSecurityGroupRequest = new CreateSecurityGroupRequest();
                createSecurityGroupRequest.GroupName = securityGroupName;
                createSecurityGroupRequest.Description = securityGroupDescription;
                // vpcId is passed through unchanged.
                createSecurityGroupRequest.VpcId = vpcId;

                return amazonEC2Client.CreateSecurityGroupAsync(createSecurityGroupRequest).GetAwaiter().GetResult().GroupId;
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return null;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return null;
            }
        }

        /// <summary>
        /// Returns all zones of the endpoint's region, or null on failure.
        /// </summary>
        public static List<AvailabilityZone> DescribeAvailabilityZones(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<AvailabilityZone> availabilityZoneList = new List<AvailabilityZone>();
            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                DescribeAvailabilityZonesRequest request = new DescribeAvailabilityZonesRequest();
                DescribeAvailabilityZonesResponse describeAvailabilityZonesResponse = amazonEC2Client.DescribeAvailabilityZonesAsync(request).GetAwaiter().GetResult();
                availabilityZoneList.AddRange(describeAvailabilityZonesResponse.AvailabilityZones);
                
                return availabilityZoneList;
            }
            catch (Exception e)
            {
                // Unlike the other methods this catches every exception type, but ManageException
                // logs each one and fills awsErrorInfo only for AmazonEC2Exception.
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return null;
            }
        }

        /// <summary>
        /// Keeps only the low byte of the state code, modifying the passed instance in place.
        /// Example: 272 is cast to ushort (still 272), and 272 &amp; 0xFF gives 16, matching
        /// MyInstanceState.Running.
        /// </summary>
        public static void FixInstanceState(ref Instance instance)
        {
            // The ushort cast keeps the low 16 bits before the mask is applied; the mask alone
            // already limits the result to 0..255.
            ushort currentState = (ushort)instance.State.Code;
            instance.State.Code = currentState & 0xFF;
        }

        /// <summary>
        /// Returns the images for the given owners, or null on failure.
        /// </summary>
        public static List<Image> GetAmi(AwsApiCallInfo awsApiCallInfo, List<string> ownerList,out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<Image> amiList = new List<Image>();

            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                DescribeImagesRequest request = new DescribeImagesRequest();
                // The caller's list object is assigned to the request, not copied.
                request.Owners = ownerList;

                DescribeImagesResponse describeImagesResponse = amazonEC2Client.DescribeImagesAsync(request).GetAwaiter().GetResult();
                amiList.AddRange(describeImagesResponse.Images);
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return null;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return null;
            }
            return amiList;
        }

        /// <summary>
        /// Asks for the status of a single instance and returns the first entry. If the response
        /// list is empty, the indexer throws; the general handler logs that and returns null with
        /// awsErrorInfo still null.
        /// </summary>
        public static InstanceStatus GetInstanceStatus(AwsApiCallInfo awsApiCallInfo, string instanceId, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;

            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                DescribeInstanceStatusRequest describeInstanceStatusRequest = new DescribeInstanceStatusRequest();
                describeInstanceStatusRequest.InstanceIds = new List<string> { instanceId };

                DescribeInstanceStatusResponse describeInstanceStatusResponse = amazonEC2Client.DescribeInstanceStatusAsync(describeInstanceStatusRequest).GetAwaiter().GetResult();
                return describeInstanceStatusResponse.InstanceStatuses[0];
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return null;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return null;
            }
        }

        /// <summary>
        /// Returns every key pair visible in the region, or null on failure.
        /// </summary>
        public static List<KeyPairInfo> GetKeyPairs(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<KeyPairInfo> keyPairInfoList = new List<KeyPairInfo>();

            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                DescribeKeyPairsRequest request = new DescribeKeyPairsRequest();
                DescribeKeyPairsResponse describeKeyPairsResponse =amazonEC2Client.DescribeKeyPairsAsync(request).GetAwaiter().GetResult();
                keyPairInfoList.AddRange(describeKeyPairsResponse.KeyPairs);
                return keyPairInfoList;
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return null;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return null;
            }
        }

        /// <summary>
        /// Lists instances across all reservations and normalises each one. It returns null on
        /// failure or when Reservations is null; awsErrorInfo is filled only in the EC2-exception
        /// case.
        /// </summary>
        public static List<Instance> GetRunningInstances(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            LogService.LogDebug("GetRunningInstances - Enter");

            awsErrorInfo = null;
            List<Instance> runningInstanceList = new List<Instance>();

            try
            {
                LogService.LogDebug("CreateAmazonEC2Client - Before");
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);
                LogService.LogDebug("CreateAmazonEC2Client - After");

                // The request carries no filters, so every instance the call returns is included,
                // whatever its state.
                DescribeInstancesRequest describeInstancesRequest = new DescribeInstancesRequest();
                LogService.LogDebug("DescribeInstances - Before");
                DescribeInstancesResponse describeInstancesResponse = amazonEC2Client.DescribeInstancesAsync(describeInstancesRequest).GetAwaiter().GetResult();
                if (describeInstancesResponse.Reservations == null)
                {
                    LogService.LogDebug("DescribeInstances - After : got null reservations");
                    return null;
                }
                LogService.LogDebug($"DescribeInstances - After : got {describeInstancesResponse.Reservations.Count} instances");

                // Each reservation can hold several instances, and SelectMany flattens them into
                // one list.
                runningInstanceList.AddRange(describeInstancesResponse.Reservations
                    .SelectMany(reservation => reservation.Instances));

                LogService.LogDebug($"AddRange affected {runningInstanceList.Count} instances in the resulting list");

                // Instance is a class, so copy refers to the same object as the list entry, and
                // both fixes change the instances that are returned.
                foreach (Instance instance in runningInstanceList)
                {
                    Instance copy = instance;
                    FixInstanceState(ref copy);
                    FixPlatform(ref copy);
                }
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                LogService.LogDebug("GetRunningInstances - Exit by exception handling block");
                return null;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return null;
            }
            LogService.LogDebug("GetRunningInstances - Exit normally");
            return runningInstanceList;
        }

        /// <summary>
        /// Wraps each instance from GetRunningInstances in an AwsInstance. An empty account gives
        /// an empty list, not null.
        /// </summary>
        public static List<AwsInstance> GetRunningInstancesWrapped(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            LogService.LogDebug("GetRunningInstancesWrapped - Enter");

            awsErrorInfo = null;
            List<AwsInstance> runningInstanceList = new List<AwsInstance>();

            try
            {
                LogService.LogDebug("GetRunningInstancesWrapped - about to call GetRunningInstances");
                // GetRunningInstances handles its own exceptions, so a null here means its EC2
                // error, if any, is already in awsErrorInfo through this out argument.
                List<Instance> runningInstances = GetRunningInstances(awsApiCallInfo, out awsErrorInfo);
                if (runningInstances == null)
                {
                    LogService.LogDebug("GetRunningInstancesWrapped - GetRunningInstances returned null");
                    return null;
                }

                // Each AwsInstance is built from an Instance whose state and platform have already
                // been normalised.
                if (runningInstances.Count > 0)
                    runningInstanceList.AddRange(runningInstances.Select(runningInstance => new AwsInstance(runningInstance)));
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                LogService.LogDebug("GetRunningInstancesWrapped - Exit from exception catch");
                return null;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return null;
            }
            LogService.LogDebug("GetRunningInstancesWrapped - Exit normally");
            return runningInstanceList;
        }

        /// <summary>
        /// Returns every security group from an unfiltered request, or null on failure.
        /// </summary>
        public static List<SecurityGroup> GetSecurityGroups(AwsApiCallInfo awsApiCallInfo, List<string> ownerList, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<SecurityGroup> securityGroupsList = new List<SecurityGroup>();

            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                DescribeSecurityGroupsRequest request = new DescribeSecurityGroupsRequest();

                DescribeSecurityGroupsResponse describeSecurityGroupsResponse = amazonEC2Client.DescribeSecurityGroupsAsync(request).GetAwaiter().GetResult();
                securityGroupsList.AddRange(describeSecurityGroupsResponse.SecurityGroups);
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return null;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return null;
            }
            return securityGroupsList;
        }

        /// <summary>
        /// Launches instances from a request the caller has built and returns the reservation. A
        /// response without a reservation is logged and returns null, just as failures do.
        /// </summary>
        public static Reservation LaunchInstance(AwsApiCallInfo awsApiCallInfo, RunInstancesRequest runInstancesRequest, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                RunInstancesResponse runInstancesResponse = amazonEC2Client.RunInstancesAsync(runInstancesRequest).GetAwaiter().GetResult();
                if (runInstancesResponse.Reservation == null)
                    LogService.LogSilentError("AwsManager.LaunchInstance returned RunInstanceResponse with null Reservation");
                else if (runInstancesResponse.Reservation.Instances == null)
                    LogService.LogDebug("AwsManager.LaunchInstance RunInstanceResponse contains null Instances");
                else
                    LogService.LogDebug($"AwsManager.LaunchInstance RunInstanceResponse.Instances has {runInstancesResponse.Reservation.Instances.Count} instances, reservationID is {runInstancesResponse.Reservation.ReservationId}");

                return runInstancesResponse.Reservation;
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return null;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return null;
            }
        }

        /// <summary>
        /// Opens a temporary connection for an instance without adding it to the saved list. Only
        /// the exact value "windows", ignoring case, gives RDP; null, empty or any other platform
        /// gives SSH on port 22.
        /// </summary>
        public static void QuickConnect(AwsInstance awsInstance)
        {
            ConnectionType connectionType = ConnectionType.PuttySSHShell;
            // A null platform becomes an empty string here, so ToLowerInvariant is never called on
            // null.
            if ((!string.IsNullOrEmpty(awsInstance.Platform) ? awsInstance.Platform : string.Empty).ToLowerInvariant() == "windows")
                connectionType = ConnectionType.RDPConfigured;

            Connection quickConnection = ConnectionService.CreateConnectionDynamicInstance(connectionType, withProperties: true);
            if (connectionType == ConnectionType.PuttySSHShell)
            {
                quickConnection.SubMode = (int)PuttyMode.SSH;
                quickConnection.HostPort = 22;
            }

            List<KeyValuePair<AwsHostType, string>> dnsNames = new List<KeyValuePair<AwsHostType, string>>();
            if (!string.IsNullOrEmpty(awsInstance.PublicDnsName))
                dnsNames.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PublicDns, awsInstance.PublicDnsName));
            if (!string.IsNullOrEmpty(awsInstance.PrivateDnsName))
                dnsNames.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PrivateDns, awsInstance.PrivateDnsName));
            if (!string.IsNullOrEmpty(awsInstance.IpAddress))
                dnsNames.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PublicIp, awsInstance.IpAddress));
            if (!string.IsNullOrEmpty(awsInstance.PrivateIpAddress))
                dnsNames.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PrivateIp, awsInstance.PrivateIpAddress));

            // Host selection follows the same order and rules as in CreateConnection, and
            // cancelling the choice opens nothing.
            string selectedHost = string.Empty;
            if (dnsNames.Count > 0)
            {
                if (dnsNames.Count > 1)
                {
                    var result = UIService.ShowAwsCreateConnectionOptions(dnsNames);
                    if (result.Canceled)
                        return;

                    selectedHost = result.SelectedHost;
                }
                else
                    selectedHost = dnsNames[0].Value;
            }

            quickConnection.Host = selectedHost;
            quickConnection.Name = awsInstance.NameOrDnsName;
            if (connectionType == ConnectionType.PuttySSHShell)
            {
                // Only SSH connections go through this dialog, which receives the connection being
                // built. Any result other than OK drops it, while RDP connections open without a
                // dialog.
                if ( UIService.ShowAwsQuickConnect(awsInstance, quickConnection) != System.Windows.Forms.DialogResult.OK)
                {
                    quickConnection = null;
                }

            }


            if (quickConnection != null)
                ConnectionService.OpenConnection(quickConnection);
        }

        /// <summary>
        /// Success is judged only by the response carrying a non-empty RequestId in its metadata.
        /// </summary>
        public static bool RebootInstance(AwsApiCallInfo awsApiCallInfo, string instanceId, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;

            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                RebootInstancesRequest rebootInstancesRequest = new RebootInstancesRequest();
                rebootInstancesRequest.InstanceIds.Add(instanceId);

                RebootInstancesResponse rebootInstancesResponse = amazonEC2Client.RebootInstancesAsync(rebootInstancesRequest).GetAwaiter().GetResult();
                return !string.IsNullOrEmpty(rebootInstancesResponse.ResponseMetadata.RequestId);
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return false;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return false;
            }
        }

        /// <summary>
        /// Same contract as the authorize methods: nothing is returned, and awsErrorInfo is set
        /// only for an AmazonEC2Exception.
        /// </summary>
        public static void RevokeSecurityGroupIngress(AwsApiCallInfo awsApiCallInfo, RevokeSecurityGroupIngressRequest revokeSecurityGroupIngressRequest, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint).RevokeSecurityGroupIngressAsync(revokeSecurityGroupIngressRequest).GetAwaiter().GetResult();
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
            }
        }

        /// <summary>
        /// Serialises any object to indented XML text with a declaration. theObject must not be
        /// null, because its runtime type is read first to build the serializer.
        /// </summary>
        public static string SerializeObjectToString(object theObject)
        {
            XmlSerializer serializer = new XmlSerializer(theObject.GetType());
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = new UnicodeEncoding(false, false),
                Indent = true,
                OmitXmlDeclaration = false
            };

            using (StringWriter textWriter = new StringWriter())
            {
                // Disposing the XmlWriter in this inner block flushes it, so textWriter already
                // holds the complete document when ToString is called below.
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    serializer.Serialize(xmlWriter, theObject);
                }

                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Returns true when the response lists at least one starting instance; an empty list is
        /// logged and gives false.
        /// </summary>
        public static bool StartInstance(AwsApiCallInfo awsApiCallInfo, string instanceId, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;

            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                StartInstancesRequest startInstancesRequest = new StartInstancesRequest();
                startInstancesRequest.InstanceIds.Add(instanceId);

                StartInstancesResponse startInstancesResponse = amazonEC2Client.StartInstancesAsync(startInstancesRequest).GetAwaiter().GetResult();
                if (startInstancesResponse.StartingInstances.Count == 0)
                {
                    LogService.LogSilentError("AwsManager.StartInstance started 0 instances");
                }


                return startInstancesResponse.StartingInstances.Count > 0;
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return false;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return false;
            }
        }

        /// <summary>
        /// Same contract as StartInstance, judged by the list of stopping instances.
        /// </summary>
        public static bool StopInstance(AwsApiCallInfo awsApiCallInfo, string instanceId, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;

            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                StopInstancesRequest stopInstancesRequest = new StopInstancesRequest();
                stopInstancesRequest.InstanceIds.Add(instanceId);

                StopInstancesResponse stopInstancesResponse = amazonEC2Client.StopInstancesAsync(stopInstancesRequest).GetAwaiter().GetResult();
                if (stopInstancesResponse.StoppingInstances.Count == 0)
                {
                    LogService.LogSilentError("AwsManager.StopInstance stopped 0 instances");
                }


                return stopInstancesResponse.StoppingInstances.Count > 0;
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return false;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return false;
            }
        }

        /// <summary>
        /// Same contract as StartInstance, judged by the list of terminating instances.
        /// </summary>
        public static bool TerminateInstance(AwsApiCallInfo awsApiCallInfo, string instanceId, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;

            try
            {
                AmazonEC2Client amazonEC2Client =
                    new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                        awsApiCallInfo.Endpoint);

                TerminateInstancesRequest terminateInstancesRequest = new TerminateInstancesRequest();
                terminateInstancesRequest.InstanceIds.Add(instanceId);

                TerminateInstancesResponse terminateInstancesResponse = amazonEC2Client.TerminateInstancesAsync(terminateInstancesRequest).GetAwaiter().GetResult();
                if (terminateInstancesResponse.TerminatingInstances.Count == 0)
                {
                    LogService.LogSilentError("AwsManager.TerminateInstance terminated 0 instances");
                }


                return terminateInstancesResponse.TerminatingInstances.Count > 0;
            }
            catch (AmazonEC2Exception e)
            {
                if (ManageException(e, out AwsErrorInfo currentAwsErrorInfo))
                    awsErrorInfo = currentAwsErrorInfo;
                return false;
            }
            catch (Exception e)
            {
                LogService.LogSilentError(e);
                return false;
            }
        }

        /// <summary>
        /// Turns an empty platform into "linux", so later code sees an explicit value; any other
        /// value is left as it is.
        /// </summary>
        private static void FixPlatform(ref Instance runningInstance)
        {
            if ((string) runningInstance.Platform == string.Empty)
                runningInstance.Platform = "linux";
        }

        /// <summary>
        /// Logs every exception it is given and returns true only for an AmazonEC2Exception, in
        /// which case awsErrorInfo holds its details. Handlers that catch AmazonEC2Exception
        /// therefore always get true.
        /// </summary>
        private static bool ManageException(Exception exception, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;

            LogService.LogSilentError(exception);

            if (exception is AmazonEC2Exception amazonEC2Exception)
            {
                awsErrorInfo = AwsErrorInfo.CreateFromAmazonEC2Exception(amazonEC2Exception);
                return true;
            }

            return false;
        }
    }
}
