/*
 * Adds retries to WebClient downloads and a batch mode that downloads several files one after
 * another. DownloadFilesAsync fills the batch fields and DownloadNextFile starts the file at
 * _index. The OnDownloadFileCompleted override then retries that file, moves on to the next one,
 * or raises one completion event for the whole batch. A non-null _remoteUris marks a running
 * batch, so only one batch can run at a time.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.ComponentModel;
using LorsaRa.Common.Collections;
using System.Collections.Generic;


namespace LorsaRa.Common
{
	public class WebClientEx : WebClient
	{
		private int _maxTryOuts;
		private int _count;
		private int _index;
		private int _tryOut;
		private object _userToken;
		/// <summary>
		/// Header snapshot taken before the first batch file. It is kept for the instance's
		/// lifetime and copied back into Headers before each later file.
		/// </summary>
		private WebHeaderCollection _headers;
		private IList<Uri> _remoteUris;
		private IList<string> _localPaths;
		private List<Exception> _errors;
		
		public WebClientEx()
		{
			Headers[HttpRequestHeader.CacheControl] = "no-cache";
		}
		
		
		public void DownloadFilesAsync(IEnumerable<Uri> remoteUris, IEnumerable<string> localPaths, int tryOuts = 3)
		{
			if(_remoteUris != null)
			{
				throw new InvalidOperationException("Download is already in progress");
			}
			
			_remoteUris = new List<Uri>(remoteUris);
			_localPaths = new List<string>(localPaths);
			
			if(_remoteUris.Count != _localPaths.Count)
			{
				throw new ArgumentException("Remote uris and local paths must contain the amount of data.");
			}
			
			_errors = new List<Exception>();
			
			_count = _remoteUris.Count;
			_index = 0;
			_tryOut = 0;
			_maxTryOuts = tryOuts;
			
			// An empty batch clears its state and raises the completion event at once, with no
			// error.
			if(_count == 0)
			{
				_remoteUris = null;
				_localPaths = null;
				base.OnDownloadFileCompleted(new AsyncCompletedEventArgs(null, false, _userToken));
				return;
			}
			
			DownloadNextFile();
		}
		
		
		public void DownloadFileAsync(Uri address, string fileName, int tryOuts = 3, object userToken = null)
		{
			_userToken = userToken;
			DownloadFilesAsync(new[]{address}, new[]{fileName}, tryOuts);
		}
		
		
		public new void DownloadFile(string address, string fileName, int tryOuts)
		{
			// Values below 1 still make one attempt. Each failure is logged, and only the last one
			// is rethrown.
			if(tryOuts < 1)
			{
				tryOuts = 1;
			}
			
			for(int i = 0; i < tryOuts; ++i)
			{
				try
				{
					base.DownloadFile(address, fileName);
				}
				catch(Exception exception)
				{
					ApplicationLog.Instance.AddException(exception);
					
					if(i == tryOuts - 1)
					{
						throw;
					}
					continue;
				}
				
				break;
			}
		}
		
		
		public byte[] DownloadData(string address, int tryOuts)
		{
			if(tryOuts < 1)
			{
				tryOuts = 1;
			}
			
			for(int i = 0; i < tryOuts; ++i)
			{
				try
				{
					return base.DownloadData(address);
				}
				catch(Exception exception)
				{
					ApplicationLog.Instance.AddException(exception);
					
					if(i == tryOuts - 1)
					{
						throw;
					}
					continue;
				}
			}
			
			// Never reached, because the last pass either returns or rethrows; C# needs every path
			// to end that way.
			throw new InvalidOperationException("This code should be unreachable.");
		}
		
		
		public async new Task<byte[]> DownloadDataTaskAsync(string address, int tryOuts)
		{
			if(tryOuts < 1)
			{
				tryOuts = 1;
			}
			
			for(int i = 0; i < tryOuts; ++i)
			{
				try
				{
					return await base.DownloadDataTaskAsync(address);
				}
				catch(Exception exception)
				{
					ApplicationLog.Instance.AddException(exception);
					
					if(i == tryOuts - 1)
					{
						throw;
					}
					continue;
				}
			}
			
			throw new InvalidOperationException("This code should be unreachable.");
		}
		
		
		
		protected override void OnDownloadFileCompleted(AsyncCompletedEventArgs e)
		{
			bool downloadCompleted = !e.Cancelled;
			
			if(downloadCompleted && e.Error != null)
			{
				// With tryOuts 3, _tryOut runs from 0 to 3 on the first three failures, so a file
				// gets four attempts before its error is recorded.
				if(_remoteUris != null && _tryOut++ < _maxTryOuts)
				{
					DownloadNextFile();
					return;
				}
				
				_errors?.Add(e.Error);
			}
			
			
			// On bool, &= evaluates both sides, so _index advances even on cancellation, and a
			// cancellation then ends the batch.
			downloadCompleted &= ++_index < _count;
			
			if(downloadCompleted)
			{
				_tryOut = 0;
				DownloadNextFile();
				return;
			}
			
			if(_errors.IsNullOrEmpty())
			{
				base.OnDownloadFileCompleted(e);
			}
			else
			{
				// Reports the batch's first recorded error instead of this file's own result.
				base.OnDownloadFileCompleted(new AsyncCompletedEventArgs(_errors[0], e.Cancelled, e.UserState));
			}
			
			_remoteUris = null;
			_localPaths = null;
			_count = 0;
		}
		
		
		
		private void DownloadNextFile()
		{
			Uri remoteUri = _remoteUris[_index];
			string localPath = _localPaths[_index];
			
			if(_headers == null)
			{
				BackupHeaders();
			}
			else
			{
				SetHeaders();
			}
			
			object userToken = _userToken;
			
			// Without a caller token, a progress text is formatted from the 1-based file number
			// and the total, e.g. 2 and 5 for the second of five files.
			if(userToken.IsNull())
			{
				userToken = string.Format(ResourceValue<string>.GetValue("DownloadingFileFormat"), _index + 1, _count);
			}
			
			base.DownloadFileAsync(remoteUri, localPath, userToken);  
		}
		
		
		
		private void BackupHeaders()
		{
			_headers = new WebHeaderCollection();
			
			foreach(string key in Headers.AllKeys)
			{
				string value = Headers[key];
				_headers.Add(key, value);
			}
		}

		
		private void SetHeaders()
		{
			Headers.Clear();
			
			foreach(string key in _headers.AllKeys)
			{
				string value = _headers[key];
				Headers.Add(key, value);
			}
		}
	}
}
