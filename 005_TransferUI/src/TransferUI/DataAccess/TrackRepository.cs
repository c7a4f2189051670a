/*
 * Keeps an in-memory list of a device's tracks and builds per-category track models from it.
 * InitDeviceMediaData fills _sourceTracks from the device's track binding list and then appends
 * its purchased tracks. GetTrackListByMediaType filters that combined list by the MediaType values
 * tied to the chosen tree node and wraps each match in a TrackModel inside TrackModelList.
 * RefreshData chains a device refresh, CleanMediaData and InitDeviceMediaData, so the filter step
 * has to run again afterwards to refill the models. CleanMediaData leaves _sourceTracks null, and
 * the other methods check for that before using it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using TransferUI.Utilities;
using CalrivioPodLib.Parsers.iTunesDB;
using ToolsHelper.SysLog;
using TransferUI.ViewModel.ControlViewModel;
using CalrivioPodLib.CommonEnum;

namespace TransferUI.DataAccess
{
    public class TrackRepository
    {        
        #region MemberVariables
        /// <summary>
        /// Raw tracks from the device. This is null after CleanMediaData until InitDeviceMediaData
        /// reassigns it, and GetTrackListByMediaType checks for that before filtering.
        /// </summary>
        private List<Track> _sourceTracks = new List<Track>();
        /// <summary>
        /// Models for the currently selected media node. GetTrackListByMediaType clears and refills
        /// this same list, so anyone holding the reference sees the new contents.
        /// </summary>
        private List<TrackModel> _trackModelList = new List<TrackModel>();
        #endregion

        #region MemberProperties

        public List<Track> SourceTracks
        {
            get { return _sourceTracks; }
            set { _sourceTracks = value; }
        }
        public List<TrackModel> TrackModelList
        {
            get { return _trackModelList; }
            set { _trackModelList = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reloads music on the device first, then drops both cached lists and rebuilds
        /// _sourceTracks. TrackModelList stays empty until GetTrackListByMediaType runs again.
        /// </summary>
        public void RefreshData(IPod ipod)
        {
            ipod.RefreshMusic();
            CleanMediaData();

            InitDeviceMediaData(ipod);
        }

        public void InitDeviceMediaData(IPod ipod)
        {
            if (ipod == null)
            {
                LogMessager.WriteInfo("device ipod object is null.");
                return;
            }

            if (ipod.Tracks != null)
            {
                // ToList builds a new list, so the later AddRange of purchases does not touch the
                // device's own binding list.
                _sourceTracks = ipod.Tracks.BindingList.ToList();
            }
            if (ipod.Purchase != null)
            {
                var purList = ipod.Purchase.PurchasesTracks;
                if(purList != null && purList.Count() > 0)
                {
                    // _sourceTracks is null here when CleanMediaData ran earlier and the device
                    // has no Tracks collection.
                    if (_sourceTracks == null)
                    {
                        _sourceTracks = new List<Track>();
                    }
                    // Purchased tracks follow the regular ones, and every media filter works on
                    // this combined list.
                    _sourceTracks.AddRange(purList);
                }
            }
        }

        #region Media Nodes

        /// <summary>
        /// Only refreshes music when asked and then calls EndSync. SelectType is not read, and
        /// nothing happens when no device matches the key.
        /// </summary>
        public void QueryMediaOrPlayList(string IdentifyKey, LeftTreeNodesEnum SelectType, bool IsRefresh)
        {
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(IdentifyKey);
            if (ipod != null)
            {
                if (IsRefresh)
                {
                    ipod.RefreshMusic();
                }
                ipod.EndSync();
            }
        }
        
        /// <summary>
        /// selectType is compared with the string names of Nodes values, and a name that matches
        /// none leaves TrackModelList empty. Example: Nodes.MediaVoiceMemo.ToString() keeps tracks
        /// whose MediaType is VoiceMemo or Voice and wraps each one in a new TrackModel.
        /// </summary>
        public void GetTrackListByMediaType(string selectType)
        {
            if (TrackModelList != null)
            {
                TrackModelList.Clear();
            }
            List<Track> sourceList = null;
            if (_sourceTracks != null)
            {
                if (selectType == Nodes.MediaMusic.ToString())//Music
                {
                    sourceList = _sourceTracks.FindAll(t => t.MediaType == MediaType.Audio || t.MediaType == MediaType.AudioAndVideo);
                }
                else if (selectType == Nodes.MediaVideo.ToString())
                {
                    sourceList = _sourceTracks.FindAll(t => t.MediaType == MediaType.Video);
                }
                else if (selectType == Nodes.MediaVideoPodcast.ToString())//VIDEO PODCAST
                {
                    sourceList = _sourceTracks.FindAll(t => (int)t.MediaType == 1024);
                }
                else if (selectType == Nodes.MediaVoiceMemo.ToString())//Voice Memos
                {
                    sourceList = _sourceTracks.FindAll(t => t.MediaType == MediaType.VoiceMemo || t.MediaType == MediaType.Voice);
                }
                else if (selectType == Nodes.MediaAudioBook.ToString())//AUDIO BOOK
                {
                    sourceList = _sourceTracks.FindAll(t => t.MediaType == MediaType.AudioBook);
                }
                else if (selectType == Nodes.MediaPodcast.ToString())//PODCAST
                {
                    sourceList = _sourceTracks.FindAll(t => t.MediaType == MediaType.Podcast || t.MediaType == MediaType.PodcastSecond);
                }
                else if (selectType == Nodes.MediaiTunesU.ToString())//iTunes U
                {
                    sourceList = _sourceTracks.FindAll(t => (int)t.MediaType == 0x200001 || (int)t.MediaType == 0x200002 || (int)t.MediaType == 0x200000);
                }
                else if (selectType == Nodes.MediaBooks.ToString())//Books
                {
                    sourceList = _sourceTracks.FindAll(t => t.MediaType == MediaType.E_Libbook);
                }
                else if (selectType == Nodes.MediaMovies.ToString())//MOVIE
                {
                    sourceList = _sourceTracks.FindAll(t => (int)t.MediaType == 0x4000);
                }
                else if (selectType == Nodes.MediaPurchased.ToString())//Purchased iPhone
                {
                    sourceList = _sourceTracks.FindAll(t => (int)t.MediaType == 0x400000 || (int)t.MediaType == 0x800000);
                }
            }

            if (sourceList != null && sourceList.Count > 0)
            {
                TrackModel track;
                foreach (Track item in sourceList)
                {
                    track = new TrackModel(item);
                    TrackModelList.Add(track);
                }
            }
            else
            {
                TrackModelList.Clear();
            }
        }
        
        #endregion

        /// <summary>
        /// Tracks whose raw MediaType is 0x400000 or 0x800000 get no artwork. For other tracks, the
        /// iOS call filling a byte array is used when CheckIos5below returns false; otherwise the
        /// older call filling a bitmap is used. Both request the 256x256 format.
        /// </summary>
        public void ReadTrackArtworkData(IPod ipod, TrackModel track)
        {
            if ((int)track.TrackItem.MediaType != 0x400000 && (int)track.TrackItem.MediaType != 0x800000)
            {
                if (!ToolsHelperView.CheckIos5below(ipod))
                {
                    track.TrackItem.GetIosMediaAlbumArtwork(ipod, ArtworkFormat.Type_256_256);
                    track.ArtworkByte = track.TrackItem.ArtworkByteData;
                }
                else
                {
                    track.TrackItem.GetPodMediaAlbumArtwork(ArtworkFormat.Type_256_256);
                    track.ArtworkBitmap = track.TrackItem.ArtworkBitmap;                    
                }
            }
        }

        /// <summary>
        /// Clears and nulls the source list, empties TrackModelList, then forces a garbage
        /// collection. Setting the list to null is why other methods check _sourceTracks before
        /// using it.
        /// </summary>
        public void CleanMediaData()
        {
            if (_sourceTracks != null)
            {
                _sourceTracks.Clear();
                _sourceTracks = null;
            }
            if (TrackModelList != null)
            {
                TrackModelList.Clear();
            }
            GC.Collect();
        }

        #endregion
    }
}
