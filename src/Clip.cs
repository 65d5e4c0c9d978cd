/*
 * Holds start and end markers over a source length in seconds, initially 0 and the full length,
 * and moves a marker only when its placement check passes, returning whether it moved. The checks
 * treat positions closer than half the minimum clip length as equal.
 */
using System;

public class Clip
{
	private double _startMarkerPosition;
	private double _endMarkerPosition;
	private double _sourceLengthInSeconds;
	private double _minimumClipLengthInSeconds;

	public Clip(double SourceLengthInSeconds, double MinimumClipLengthInSeconds = 0)
	{
		_minimumClipLengthInSeconds = MinimumClipLengthInSeconds;
		_startMarkerPosition = 0;
		_endMarkerPosition = SourceLengthInSeconds;
		_sourceLengthInSeconds = SourceLengthInSeconds;
	}

	public double StartMarkerPosition
	{
		get { return _startMarkerPosition; }
	}

	public double EndMarkerPosition
	{
		get { return _endMarkerPosition; }
	}

	public double SourceDuration
	{
		get { return _sourceLengthInSeconds; }
		set { _sourceLengthInSeconds = value; }
	}

	public double MinClipLength
	{
		get { return _minimumClipLengthInSeconds; }
	}

	public bool IsEmpty()
	{
		// True only when all four values are zero.
		if (_startMarkerPosition == 0 && _endMarkerPosition == 0 && _sourceLengthInSeconds == 0 && _minimumClipLengthInSeconds == 0)
		{
			return true;
		}
		return false;
	}

	public double GetDuration()
	{
		return _endMarkerPosition - _startMarkerPosition;
	}

	private bool IsSmallerThan(double Offset1, double Offset2)
	{
		return !Equals(Offset1, Offset2) && (Offset1 < Offset2);
	}
	private bool IsBiggerThan(double Offset1, double Offset2)
	{
		return !Equals(Offset1, Offset2) && (Offset1 > Offset2);
	}
	private bool Equals(double Offset1, double Offset2)
	{
		// With the default minimum 0 nothing counts as equal, so the checks reduce to plain < and
		// >; with minimum 2, 9.2 equals 10 since 0.8 < 1.
		return Math.Abs(Offset1 - Offset2) < _minimumClipLengthInSeconds / 2;
	}

	public bool IsStartMarkerPlacementValid(double MarkerPosition)
	{
		// Minimum 2, end 10: a start of 10.5 passes, being within the tolerance of the end.
		if (IsSmallerThan(MarkerPosition, 0) ||
			IsBiggerThan(MarkerPosition, _endMarkerPosition))
		{
			return false;
		}
		return true;
	}

	public bool IsEndMarkerPlacementValid(double MarkerPosition)
	{
		// The end is rejected when below 0, within the tolerance of 0, or below the start by more
		// than the tolerance.
		if (IsSmallerThan(MarkerPosition, 0) ||
			Equals(MarkerPosition, 0) ||
			IsSmallerThan(MarkerPosition, _startMarkerPosition))
		{
			return false;
		}

		return true;
	}

	public bool SetStartMarkerPosition(double MarkerPosition)
	{
		bool success = false;
		if (IsStartMarkerPlacementValid(MarkerPosition))
		{
			_startMarkerPosition = MarkerPosition;
			success = true;
		}
		return success;
	}

	public bool SetEndMarkerPosition(double MarkerPosition)
	{
		bool success = false;
		if (IsEndMarkerPlacementValid(MarkerPosition))
		{
			_endMarkerPosition = MarkerPosition;
			success = true;
		}
		return success;
	}
}
