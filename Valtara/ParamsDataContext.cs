/*
 * View model for a parameters form that binds region, request type, OKATO and OKTMO codes and a
 * list of saved option sets kept in a database. The constructor loads the option headers, copies
 * the incoming request parameters and fetches the region and type lists. SetSelectedId loads one
 * saved set into _currnetBody. After that, each of the four code setters also writes its new value
 * into that body as well as raising PropertyChanged. IsValid combines a stored flag with non-empty
 * region and type checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using Support;

namespace Valtara
{
	internal class ParamsDataContext : INotifyPropertyChanged
	{
		public delegate void SelectionChanged(int id);
		public ParamsDataContext(RequestParams inparam)
		{
			AppSettings.Init();
			_db = new DBUtils(AppSettings.GetInstance().DatabasePath);
			_headers = new ObservableCollection<AdditionalOptionHeader>();
			foreach (var header in _db.GetAdditionalOptions())
			{
				_headers.Add(header);
			}
			//binding with inparam
			Okato = inparam.Okato;
			Oktmo = inparam.Oktmo;
			ChoosedRegion = inparam.Region;
			ChoosedType = inparam.RequestType;
			ArchivePath = inparam.ArhivePath;
			
			//filling fields
			string error = null;
			_regions = RequestTypeRegionCodeGetter.GetRegions(ref error);
			_requests = RequestTypeRegionCodeGetter.GetRequestTypes(ref error);
		}
		public string Okato
		{
			get
			{
				return _okato;
			}
			set
			{
				_okato = value;
				var handler = PropertyChanged;
				if (handler != null) handler(this, new PropertyChangedEventArgs("Okato"));
				if (_currnetBody != null)
				{
					_currnetBody.Okato = _okato;
				}
				// Any edit sets the stored flag to true. The reported validity still also needs a
				// region and a type, as the IsValid getter shows.
				IsValid = true;
			}
		}

		public string Oktmo
		{
			get
			{
				return _oktmo;
			}
			set
			{
				_oktmo = value;
				var handler = PropertyChanged;
				if (handler != null) handler(this, new PropertyChangedEventArgs("Oktmo"));
				if (_currnetBody != null)
				{
					_currnetBody.Oktmo = _oktmo;
				}
				IsValid = true;
			}
		}

		public IList<RegionNode> Regions
		{
			get{ return _regions; }
		}


		public string ChoosedRegion
		{
			get 
			{ 
				return _choosedRegion; 
			}
			set
			{
				_choosedRegion = value;
				var handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs("ChoosedRegion"));
					// IsValid depends on the region, so bound controls are told to reread it as
					// well.
					handler(this, new PropertyChangedEventArgs("IsValid"));
				}
				if (_currnetBody != null)
				{
					_currnetBody.RegionCode = _choosedRegion;
				}
			}
		}

		public IList<RequestTypeNode> Types
		{
			get { return _requests; }
		}

		public string ChoosedType
		{
			get
			{
				return _choosedType;
			}
			set
			{
				_choosedType = value;
				var handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs("ChoosedType"));
					// As with the region, a type change can change the result of IsValid.
					handler(this, new PropertyChangedEventArgs("IsValid")); 
				}
				if (_currnetBody != null)
				{
					_currnetBody.TypeCode = _choosedType;
				}
				
			}
		}

		public bool IsValid
		{
			get 
			{
				// Example: with the flag true, region "77" and an empty type, this returns false.
				return _isValid && !string.IsNullOrEmpty(_choosedRegion) && !string.IsNullOrEmpty(_choosedType); 
			}
			set
			{
				_isValid = value;
				var handler = PropertyChanged;
				if(handler != null) handler(this, new PropertyChangedEventArgs("IsValid"));
			}
		}


		public ObservableCollection<AdditionalOptionHeader> Options
		{
			get { return _headers; }
		}

		public void SetSelectedId(int id)
		{
			_currnetBody = _db.GetAdditionalOption(id);
			ChoosedRegion = _currnetBody.RegionCode;
			ChoosedType = _currnetBody.TypeCode;
			Okato = _currnetBody.Okato;
			Oktmo = _currnetBody.Oktmo;
			// Assigning Okato and Oktmo above already set the flag to true. This recomputes it
			// from the OKATO and OKTMO validators and the non-empty region and type checks.
			IsValid =
				(new OkatoValidationValue().Validate(Okato, null)).IsValid &&
				(new OktmoValidationValue().Validate(Oktmo, null)).IsValid &&
				!string.IsNullOrEmpty(ChoosedRegion) && !string.IsNullOrEmpty(ChoosedType);
		}

		public string ArchivePath { get; private set; }

		public void AddOption()
		{
			// The database creates the new set under a default name and returns its header, which
			// is appended so the bound list shows it.
			_headers.Add(_db.AddAdditionalOption("Новый набор параметров"));
			
		}
		public void RemoveOption(AdditionalOptionHeader header)
		{
			// The header is removed from the bound list first, then its record is deleted from the
			// database by ID.
			_headers.Remove(header);
			_db.RemoveAddOptions(header.ID);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private readonly DBUtils _db;
		private string _okato;
		private string _oktmo;
		private readonly IList<RegionNode> _regions;
		private string _choosedRegion;
		private readonly IList<RequestTypeNode> _requests;
		private string _choosedType;
		private bool _isValid;
		private readonly ObservableCollection<AdditionalOptionHeader> _headers;
		private AdditionalOptionsBody _currnetBody;
	}
}
