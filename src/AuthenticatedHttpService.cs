/*
 * Wraps a shared HttpClient with bearer-token handling and turns GET, POST, PUT, DELETE and image
 * uploads into observables that yield one result. The current token lives in a BehaviorSubject
 * seeded from device storage at construction, and UpdateToken and SignOut keep the subject and the
 * stored JSON in step. Each request first waits for AuthHeader to apply the latest token to the
 * client's default headers and for the network to be reachable. It then sends, reads the body, and
 * returns it on success or passes the failed response to HttpResponseErrorHandler, which turns it
 * into an exception.
 */
using System;
using System.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;

namespace TALDANIA
{
public class AuthenticatedHttpService
	{
		protected HttpClient HttpClient;
		protected IDeviceService DeviceService;
		/// <summary>
		/// New subscribers get the current token, which may be null, at once, because the
		/// constructor seeds the subject; AuthHeader and IsAuthenticated both derive from it.
		/// </summary>
		public BehaviorSubject<Token> Token = new BehaviorSubject<Token>(null);

		private readonly string AuthHeaderKey = "Bearer";

		public AuthenticatedHttpService(HttpClient httpClient, IDeviceService deviceService)
		{
			DeviceService = deviceService;
			HttpClient = httpClient;

			RestoreAuthCredentials ();
		}

		public IObservable<Token> CurrentToken()
		{
			return Token;
		}

		public void RestoreAuthCredentials()
		{
			Token.OnNext (GetCachedToken ());
		}

		public IObservable<bool> IsAuthenticated()
		{
			return from token in Token
					select token != null;
		}

		/// <summary>
		/// Checks storage rather than the Token subject, so it reports a stored string even when
		/// that string does not parse into a Token.
		/// </summary>
		public bool HasToken()
		{
			string tokenString = DeviceService.StringForKey ("token");
			return tokenString != null && tokenString.Length > 0;
		}

		/// <summary>
		/// A stored value counts as legacy when it is non-empty but not a JSON object, including
		/// text that fails to parse; a missing or empty value returns false.
		/// </summary>
		public bool HasLegacyToken()
		{
			string tokenString = DeviceService.StringForKey ("token");
			if (tokenString != null && tokenString.Length > 0) {
				try {
					var legacyToken = JsonValue.Parse (tokenString) as JsonObject;
					if (legacyToken != null) {
						return false;
					} else {
						return true;
					}
				} catch (Exception e) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The token is stored before it is emitted, so subscribers that react to it and then read
		/// storage see the same value.
		/// </summary>
		protected void UpdateToken(Token token)
		{
			CacheToken(token);
			Token.OnNext (token);
		}

		public virtual IObservable<bool> SignOut()
		{
			// An empty string stands for no token, because GetCachedToken and HasToken both treat
			// an empty value as absent.
			RemoveCachedToken ();
			Token.OnNext (null);
			return Observable.Return(true);
		}

		/// <summary>
		/// Returns null for a missing or empty value, for JSON that is not an object, and when
		/// parsing or Token.FromJson throws.
		/// </summary>
		protected Token GetCachedToken()
		{
			string tokenString = DeviceService.StringForKey ("token");
			if (tokenString != null && tokenString.Length > 0) {
				try {
					var tokenObject = JsonValue.Parse (tokenString) as JsonObject;
					if (tokenObject != null) {
						return TALDANIA.Token.FromJson (tokenObject);
					} 
				} catch (Exception e) {
					return null;
				}
			}
			return null;
		}

		protected void CacheToken(Token token)
		{
			// GetCachedToken reads back only JSON objects, so the stored form must be one to be
			// restored.
			string cacheString = token.ToJson().ToString ();
			DeviceService.SetString ("token", cacheString);
		}

		protected void RemoveCachedToken()
		{
			DeviceService.SetString ("token", "");
		}

		/// <summary>
		/// Emits once per token change: true after writing headers for a non-empty value, false for
		/// a null or empty one, after removing the authorization header from the shared client.
		/// </summary>
		public IObservable<bool> AuthHeader()
		{
			// Format turns a null token or a null Value into an empty string, so the length check
			// below never sees null.
			return Token 
				.Select(token => string.Format("{0}", token?.Value))
				.Select(authentication => 
				{
			        if (authentication.Length > 0)
					{
						// DefaultRequestHeaders.Add appends, so the platform headers are added once, and
						// the shared client is changed only when the token differs from its header.
						if (!HttpClient.DefaultRequestHeaders.Contains("x-platform"))
						{
							HttpClient.DefaultRequestHeaders.Add("x-platform", "app");
							HttpClient.DefaultRequestHeaders.Add("x-platform-os", "Android");
						}
						if (HttpClient.DefaultRequestHeaders.Authorization?.Parameter != authentication)
							HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AuthHeaderKey, authentication);
						return true;
					}
					HttpClient.DefaultRequestHeaders.Authorization = null;
			 	    return false;
	       		});
		}

		public IObservable<string> HttpPutRequest(string requestUri, JsonValue body)
		{
			return HttpPostRequest(requestUri, body, true);
		}

		public IObservable<string> HttpPostRequest(string requestUri, JsonValue body, bool putInstead=false)
		{
			HttpContent postContent = null;
			// With a null body the request is sent with no content.
			if(body != null)
			{
				postContent = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
			}
           
			// Waits for the latest auth state and for a reachable network; Take(1) then
			// sends a single request even if the token or network changes later.
			return AuthHeader()
				.CombineLatest(DeviceService.NetworkStatus.DistinctUntilChanged().Where(status => status != NetworkStatus.NotReachable), 
					(authenticated, _) =>  authenticated )
				.Take(1)
				.Select(authenticated => putInstead ? Observable.FromAsync(() => HttpClient.PutAsync(requestUri, postContent) ) : 
					Observable.FromAsync(() => HttpClient.PostAsync(requestUri, postContent)))
				.Switch()
				.Select(response => response.Content.ReadAsStringAsync().ToObservable().Select(content => Tuple.Create(response, content)))
				.Switch()
				.Select(tuple => 
				{
					var response = tuple.Item1;
					var content = tuple.Item2;
					if (response.IsSuccessStatusCode)
					{
						return content;
					}
					else
					{
						// HttpResponseErrorHandler throws on every path, so a non-success status
						// ends the sequence with that exception instead of emitting null.
						HttpResponseErrorHandler(response, content);
						return null;
					}
				})
                .Take(1);
		}

		public IObservable<string> HttpPostImageRequest(string requestUri, string imageUrl)
		{
            // Captured outside the pipeline so it can be closed either when the post fails or once
            // a response arrives.
            System.IO.Stream stream = null;
            return AuthHeader()
				.CombineLatest(DeviceService.NetworkStatus.DistinctUntilChanged().Where(status => status != NetworkStatus.NotReachable),
					(authenticated, _) => authenticated)
				.Take(1)
				.Select(authenticated => {
				    try {
				        // A missing or unreadable file becomes an error on the returned sequence
				        // rather than an exception thrown to the caller.
				        stream = System.IO.File.OpenRead(imageUrl);
				        var content = new StreamContent(stream);
				        content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
				        return Observable.FromAsync(() => HttpClient.PostAsync(requestUri, content));
				    }catch(Exception e){
				        return Observable.Throw<HttpResponseMessage>(e);
				    }
				})
				.Switch()
				// A failed post closes the stream here; a response closes it below.
				.Do(_ => { }, error => stream?.Close())
				.Select(response => {
				    if(stream != null){
				        stream.Close();
				    }
					return response.Content.ReadAsStringAsync().ToObservable().Select(content => Tuple.Create(response, content));
				})
				.Switch()
				.Select(tuple =>
				{
					var response = tuple.Item1;
					var content = tuple.Item2;
					if (response.IsSuccessStatusCode)
					{
						return content;
					}
					else
					{
						HttpResponseErrorHandler(response, content);
						return null;
					}
				})
				.Take(1);
		}

        public IObservable<string> HttpDeleteRequest(string requestUri)
		{
			return HttpGetRequest(requestUri, true);
		}
        
		public IObservable<string> HttpGetRequest(string requestUri, bool deleteInstead = false)
		{
			// There is no Take(1) before sending here, unlike the POST path. A token or network
			// change before the first response issues a new request, and Switch drops the earlier
			// one. The final Take(1) then ends the sequence at the first result.
			return AuthHeader()
				     .CombineLatest(DeviceService.NetworkStatus.DistinctUntilChanged().Where(status => status != NetworkStatus.NotReachable), 
					     (authenticated, _) => authenticated )
				     .Select(authenticated => deleteInstead ? Observable.FromAsync(() => HttpClient.DeleteAsync(requestUri)) : 
                          Observable.FromAsync(() => HttpClient.GetAsync(requestUri)))
				     .Switch()
				     .Select(response => response.Content.ReadAsStringAsync().ToObservable().Select(content => Tuple.Create(response, content)))
				     .Switch()
				     .Select(tuple =>
				     {
					     var response = tuple.Item1;
					     var content = tuple.Item2;
					     if (response.IsSuccessStatusCode)
					     {
						     return content;
					     }
					     else
					     {
						     HttpResponseErrorHandler(response, content);
						     return null;
					     }
				     })
                     .Take(1);
		}

		protected void HttpResponseErrorHandler(HttpResponseMessage response, string content)
		{
			// Checks run in order: 401 and 403, then 408 and 504, then 404. Any other failure uses
			// the body's message field, and the default text stays when parsing throws an
			// ArgumentException.
			if (response.StatusCode == HttpStatusCode.Unauthorized ||
				response.StatusCode == HttpStatusCode.Forbidden) 
			{
				throw new UnauthorizedAccessException ("Token is not valid.");
			} 

			if (response.StatusCode == HttpStatusCode.RequestTimeout || 
				response.StatusCode == HttpStatusCode.GatewayTimeout) {
				throw new TimeoutException ("Timed out waiting for response.");
			}

			if (response.StatusCode == HttpStatusCode.NotFound) {
				throw new ArgumentException ("Not found");
			}

			string message = "Unexpected Error.";

			try
			{
				var jsonMessage = JsonValue.Parse (content) as JsonObject;
				message = (string)JsonHelper.ValueForKey (jsonMessage, "message");
			}
			catch (ArgumentException ae) 
			{} 

			throw new ArgumentException(message);
		}
	}
}
