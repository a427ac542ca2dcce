/*
 * Wraps three HTTP calls to a delegated task API whose base URL comes from HerokuHelper.
 * CreateTask posts task data and returns the new task's id, which is the input to GetTaskStatus
 * and GetTaskResult. Creating a task and fetching its result use the client built from the guid,
 * while the status query uses the plain client. Every method logs the URL, the status code and the
 * raw body, and reports failure as a sentinel value (-1 or null) instead of throwing.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace HelperIO
{
    public static class HerokuDelegatedTaskHelper
    {
        private static readonly Action<string> Log = HelperLog.LogWithConsole;

        /// <summary>
        /// The JsonProperty attributes map the server's snake_case keys onto these fields.
        /// </summary>
        private class TaskCreationData
        {
            [JsonProperty(PropertyName = "task_id")]
            public long taskID;
            public string status;
        }

        public class TaskStatus
        {
            [JsonProperty(PropertyName = "is_completed")]
            public bool isCompleted;
            [JsonProperty(PropertyName = "is_stopped")]
            public bool isStopped;
            public string status;
        }

        private class TaskResult
        {
            public string result;
            public string status;
        }

        /// <summary>
        /// The explicit values matter because they are sent as numbers in the query string.
        /// </summary>
        public enum DelegatedTaskType { TaskTypeRoomID = 1, TaskTypeSigning = 2 };

        public static async Task<long> CreateTask(string guid, DelegatedTaskType taskType, string taskData)
        {
            try
            {
                // Parsing an empty string yields a collection whose ToString emits URL-encoded
                // key=value pairs; "d" formats the enum as its number, so TaskTypeSigning becomes
                // task_type=2.
                var query = HttpUtility.ParseQueryString(string.Empty);
                query.Add("task_type", taskType.ToString("d"));

                string url = $"{HerokuHelper.BaseUrl}/api/app/delegated_task?{query}";
                // The task data is sent as-is as text/plain and is not JSON-serialized again.
                var content = FactoryHttpClient.GenerateStringContent(taskData);

                using (var client = HerokuHelper.GetHttpClientWithAuth(guid))
                using (var response = await client.PostAsync(url, content))
                {
                    Log($"CreateDelegatedTask {url} response status: {response.StatusCode}");
                    var result = await response.Content.ReadAsStringAsync();
                    Log(result);

                    if (response.IsSuccessStatusCode)
                    {
                        var taskCreationData = JsonConvert.DeserializeObject<TaskCreationData>(result);
                        return taskCreationData.taskID;
                    }
                }
            }
            catch (Exception e)
            {
                Log($"CreateDelegatedTask unexpected error: {e}");
            }

            // Reached on a non-success status or on any exception, so callers must check for -1
            // before using the id.
            return -1;
        }


        public static async Task<TaskStatus> GetTaskStatus(long taskID)
        {
            try
            {
                var query = HttpUtility.ParseQueryString(string.Empty);
                query.Add("task_id", taskID.ToString());
                string url = $"{HerokuHelper.BaseUrl}/api/app/delegated_task_status?{query}";

                // Unlike the other two calls, the status query uses the client that is not built
                // from a guid.
                using (var client = HerokuHelper.GetHttpClient())
                using (var response = await client.GetAsync(url))
                {
                    Log($"GetTaskStatus {url} response status: {response.StatusCode}");
                    var result = await response.Content.ReadAsStringAsync();
                    Log(result);

                    if (response.IsSuccessStatusCode)
                    {
                        var taskStatus = JsonConvert.DeserializeObject<TaskStatus>(result);
                        // Only a success response is parsed; isCompleted and isStopped are filled
                        // from is_completed and is_stopped.
                        return taskStatus;
                    }
                }
            }
            catch (Exception e)
            {
                Log($"GetTaskStatus unexpected error: {e}");
            }

            // null means the status could not be read, which differs from a task that reports
            // itself as not completed.
            return null;
        }

        public static async Task<string> GetTaskResult(string guid, long taskID)
        {
            try
            {
                var query = HttpUtility.ParseQueryString(string.Empty);
                query.Add("task_id", taskID.ToString());
                string url = $"{HerokuHelper.BaseUrl}/api/app/delegated_task?{query}";

                using (var client = HerokuHelper.GetHttpClientWithAuth(guid))
                using (var response = await client.GetAsync(url))
                {
                    Log($"GetTaskResult {url} response status: {response.StatusCode}");
                    var result = await response.Content.ReadAsStringAsync();
                    Log(result);

                    if (response.IsSuccessStatusCode)
                    {
                        var taskResult = JsonConvert.DeserializeObject<TaskResult>(result);
                        // Only the result text is returned; the parsed status field is dropped.
                        return taskResult.result;
                    }
                }
            }
            catch (Exception e)
            {
                Log($"GetTaskResult unexpected error: {e}");
            }

            return null;
        }
    }
}
