namespace DRADELIN.Base.MergeUtils
{
	using global::System;
	using Newtonsoft.Json;

}
