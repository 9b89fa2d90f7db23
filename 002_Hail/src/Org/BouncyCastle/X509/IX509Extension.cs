/*
 * X.509 extension access: critical and non-critical OID sets, and extension values looked up by
 * OID.
 */
using System;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities.Collections;

namespace Org.BouncyCastle.X509
{
	public interface IX509Extension
	{
		// Methods
		ISet GetCriticalExtensionOids();
		ISet GetNonCriticalExtensionOids();

		/// <summary>
		/// Obsolete without the error flag, so calls still compile but raise a warning.
		/// </summary>
		[Obsolete("Use version taking a DerObjectIdentifier instead")]
		Asn1OctetString GetExtensionValue(string oid);
		Asn1OctetString GetExtensionValue(DerObjectIdentifier oid);
	}
}
