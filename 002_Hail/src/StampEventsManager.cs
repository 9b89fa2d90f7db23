/*
 * Holds the user's stamp events sorted by start time and answers, per store section, whether an
 * event has unclaimed rewards or is running now. UpdateEvents replaces the list and then
 * broadcasts ON_STAMP_EVENTS_UPDATED. It broadcasts even when passed null, in which case the old
 * list stays. The section checks combine two lookups: the earliest-starting event with unclaimed
 * rewards, and the first event whose time window contains the current UTC time.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using Hail.UI;
using BELNEZA.Events;

public class StampEventsManager
{
	private List<UserStampEvent> _userStampEvents = new List<UserStampEvent>();

	public StampEventsManager()
	{
	}

	public void UpdateEvents( List<UserStampEvent> userStampEvents )
	{
		if ( userStampEvents != null )
		{
			// The passed list itself is stored and then sorted in place, so the caller's list is
			// reordered too.
			_userStampEvents = userStampEvents;
			_userStampEvents.Sort(
				delegate( UserStampEvent x, UserStampEvent y )
				{
					return x.StampEvent.StartsAt.CompareTo( y.StampEvent.StartsAt );
				}
			);
		}
		GameEventsManager.Instance.BroadcastMessage( "ON_STAMP_EVENTS_UPDATED" );
	}

	public UserStampEvent GetUnclaimedEvent()
	{
		UserStampEvent e = null;
		// The scan follows start order, so the earliest-starting event with unclaimed rewards is
		// the one returned.
		for ( int i = 0; i < _userStampEvents.Count; i++ )
		{
			UserStampEvent ev = _userStampEvents[i];
			if ( ev.HasUnclaimedRewards() )
			{
				e = ev;
				break;
			}
		}
		return e;
	}

	public UserStampEvent GetCurrentEvent()
	{
		double utcTime = ClientManager.Instance.GetUTCTime();
		for ( int i = 0; i < _userStampEvents.Count; i++ )
		{
			UserStampEvent ev = _userStampEvents[i];
			// Both bounds are inclusive; for example, an event with EndsAt 100 still counts at UTC
			// time 100.
			if ( ev.StampEvent.StartsAt <= utcTime && ev.StampEvent.EndsAt >= utcTime )
			{
				return ev;
			}
		}
		return null;
	}

	public bool EventForSection( StoreController.Section section )
	{
		return HasUnclaimedRewardForSection( section ) || HasCurrentEventForSection( section );
	}

	public bool HasUnclaimedRewardForSection( StoreController.Section section )
	{
		UserStampEvent ev = GetUnclaimedEvent();
		if ( ev != null )
		{
			// Only the earliest unclaimed event is checked, and any section other than these three
			// yields false.
			if ( ( section == StoreController.Section.SoftCurrency && ev.HasUnclaimedSCRewards() ) ||
				(	section == StoreController.Section.HardCurrency && ev.HasUnclaimedHCRewards() ) ||
				(	section == StoreController.Section.Chests && ev.HasUnclaimedChestRewards() ) )
			{
				return true;
			}
		}
		return false;
	}

	public bool HasCurrentEventForSection( StoreController.Section section )
	{
		UserStampEvent ev = GetCurrentEvent();
		if ( ev != null )
		{
			// An event counts for a section only if it defines a positive count of that section's
			// rewards.
			if ( ( section == StoreController.Section.SoftCurrency && ev.StampEvent.SCCount > 0 ) ||
				(	section == StoreController.Section.HardCurrency && ev.StampEvent.HCCount > 0 ) ||
				(	section == StoreController.Section.Chests && ev.StampEvent.ChestCount > 0 ) )
			{
				return true;
			}
		}
		return false;
	}
}
