/*
 * A picture player that only adds typed access to the picture enrichment data.
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

public class Player_Picture : Player_Enrichment {

	public PictureEnrichment PictureEnrichmentProps {
		get {
			return Enrichment as PictureEnrichment;
		}
	}
}
