/*
 * Turns one game-service call, picked by the request field, plus a Hashtable of parameters from
 * the caller into an endpoint address in url and, for most calls, a WWWForm body in form.
 * PrepareRequest first clears bIsValid, index and status, then runs the switch case for the
 * current request value. Each case joins PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID and
 * a path built from mode and the escaped userId. It attaches the secret key either as a form field
 * or, when form is left null, in the query string. A few cases also store a value in extraInfo.
 * The request field must be set before this runs, because the method reads it but never assigns
 * it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public partial class PB_Request
{
    /// <summary>
    /// Fills url, form and sometimes extraInfo from reqData according to request, and sets bIsValid
    /// to true once a case finishes. Required keys are read with the Hashtable indexer, which
    /// returns null for a missing key, so the ToString call that follows throws
    /// NullReferenceException. Optional keys are checked first with ContainsKey or Contains, which
    /// behave the same on a Hashtable. Only the PB_GET_CURRENT_TIME and PB_GET_LEAGUE_TIME cases
    /// never touch reqData, so only those two can run with reqData set to null.
    /// </summary>
    public void PrepareRequest(Hashtable reqData)
    {
        // These resets happen before any parsing. If a case throws partway through, for example on
        // a missing key or a bad number, bIsValid is left false and the half-built url or form is
        // not marked usable.
        bIsValid = false;
        index = -1;
        status = PB_requestState.NONE;

        // A request value with no matching case falls through the switch untouched. bIsValid then
        // stays false, and url and form keep whatever an earlier call put in them.
        switch (request)
        {
            case PlayblazerRequest.PB_CREATE_PROFILE:
                {
                    // mode and userId are both required here. Either one missing throws before the
                    // URL is built.
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    string path = string.Format("profile/{0}/{1}/new", mode, WWW.EscapeURL(userId));
                    // BASE_URL and APP_ID are joined with no separator, so BASE_URL must end with
                    // its own '/'. For example, mode "fb" and userId "42" give BASE_URL + APP_ID +
                    // "/profile/fb/42/new".
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    // For calls that POST a form, the secret key travels as a field in the body
                    // rather than in the URL.
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    // attribs is a JSON object in text form. It is parsed through
                    // PlayblazerManager.JsonToHashTable, and each key becomes its own form field.
                    // If attribs is absent, the profile is created with only the secret key.
                    if (reqData.ContainsKey("attribs"))
                    {
                        Hashtable attribs = PlayblazerManager.JsonToHashTable(reqData["attribs"].ToString());
                        foreach (string key in attribs.Keys)
                        {
                            // Each attribute name gets the "attrib:" prefix. For example,
                            // {"level":5} becomes the field "attrib:level" with the value "5",
                            // taken from the value's ToString.
                            form.AddField(string.Format("attrib:{0}", key), attribs[key].ToString());
                        }
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_PROFILE:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    // This path has no trailing action segment, which sets it apart from the /new
                    // path that creates a profile.
                    string path = string.Format("profile/{0}/{1}", mode, WWW.EscapeURL(userId));
                    // No form is built for this call. The secret key is added to the query string
                    // instead, and form is set to null so no body from an earlier preparation is
                    // carried over.
                    url = string.Format("{0}{1}/{2}?secret_key={3}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path, PlayblazerManager.SECRET_KEY);
                    form = null;

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_LIST_PROFILES:
                {
                    // Builds a list of {mode, id} objects, one for each user the caller asks
                    // about, and sends it as a single JSON field.
                    List<Hashtable> userList = new List<Hashtable>();

                    if (reqData.ContainsKey("users"))
                    {
                        string users = reqData["users"].ToString();
                        Hashtable usersHash = PlayblazerManager.JsonToHashTable(users);
                        // usersHash maps each user id to its mode. For example, {"42":"fb"}
                        // becomes the entry {"mode":"fb","id":"42"}. Both parts are trimmed, so
                        // stray spaces around ids or modes in the input are dropped.
                        foreach (string key in usersHash.Keys)
                        {
                            Hashtable userObj = new Hashtable();
                            userObj.Add("mode", usersHash[key].ToString().Trim());
                            userObj.Add("id", key.Trim());
                            userList.Add(userObj);
                        }
                    }

                    // If the users key is missing, userList stays empty. It still serializes to a
                    // JSON array with no entries, and the request is still marked valid with that
                    // array.
                    string usersList = LitJson.JsonMapper.ToJson(userList);
                    PlayblazerManager.PB_DebugLog("users := " + usersList);
                    if(usersList != null)
                    {
                        string path = string.Format("profile/details");
                        url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                        form = null;
                        form = new WWWForm();
                        form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                        // input_fmt set to "json" goes with the users field, which carries the
                        // JSON text built above rather than separate form fields for each user.
                        form.AddField("input_fmt", "json");
                        form.AddField("users", usersList);

                        bIsValid = true;
                    } else
                    {
                        bIsValid = false;
                    }

                    break;
                }

            case PlayblazerRequest.PB_SET_FB_TOKEN:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    // This builds the same social/graph path that PB_GET_FRIEND_LIST uses. The URL
                    // format then appends "/token" after it, so the two calls differ only by that
                    // last segment.
                    string path = string.Format("social/graph/{0}/{1}", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}/token", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    // token is required and is sent as given.
                    form.AddField("token", reqData["token"].ToString());

                    if (reqData.Contains("expires"))
                    {
                        // expires and delayed must be whole-number text. Convert.ToInt32 throws
                        // FormatException on text such as "3.5" and OverflowException on values
                        // outside the int range, and either error leaves bIsValid false.
                        form.AddField("expires", System.Convert.ToInt32(reqData["expires"].ToString()));
                    }
                    if (reqData.ContainsKey("delayed"))
                    {
                        form.AddField("delayed", System.Convert.ToInt32(reqData["delayed"].ToString()));
                    }

   
                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_UPDATE_PROFILE:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    // This has the same body rules as PB_CREATE_PROFILE, including the "attrib:"
                    // prefix on each attribute. The path lacks the /new segment.
                    string path = string.Format("profile/{0}/{1}", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    if (reqData.ContainsKey("attribs"))
                    {
                        Hashtable attribs = PlayblazerManager.JsonToHashTable(reqData["attribs"].ToString());
                        foreach (string key in attribs.Keys)
                        {
                            form.AddField(string.Format("attrib:{0}", key), attribs[key].ToString());
                        }
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_SET_USER_LOGIN:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    // Login sends only the optional device details given. Each key that is present
                    // is copied under a "ua:" prefix; for example, "app_ver" becomes "ua:app_ver".
                    // Keys that are absent are left out of the form.
                    string path = string.Format("profile/{0}/{1}/login", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    if (reqData.ContainsKey("platform"))
                    {
                        form.AddField("ua:platform", reqData["platform"].ToString());
                    }
                    if (reqData.ContainsKey("plat_ver"))
                    {
                        form.AddField("ua:plat_ver", reqData["plat_ver"].ToString());
                    }
                    if (reqData.ContainsKey("app_ver"))
                    {
                        form.AddField("ua:app_ver", reqData["app_ver"].ToString());
                    }
                    if (reqData.ContainsKey("screen_resolution"))
                    {
                        form.AddField("ua:screen_resolution", reqData["screen_resolution"].ToString());
                    }
                    if (reqData.ContainsKey("device_id"))
                    {
                        form.AddField("ua:device_id", reqData["device_id"].ToString());
                    }
                    if (reqData.ContainsKey("oem_str"))
                    {
                        form.AddField("ua:oem_str", reqData["oem_str"].ToString());
                    }


                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_SET_USER_LOGOUT:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    // Logout carries only the secret key. Any other entries in reqData besides
                    // mode and userId are ignored.
                    string path = string.Format("profile/{0}/{1}/logout", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_NOTIFICATIONS:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // Fetches notifications for one user. The only optional field is an integer
                    // limit.
                    string path = string.Format("notifications/{0}/{1}", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    if (reqData.ContainsKey("limit"))
                    {
                        // limit is parsed to int before it is added, so non-numeric text throws
                        // here instead of being sent to the service.
                        int limit = System.Convert.ToInt32(reqData["limit"].ToString());
                        form.AddField("limit", limit);
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_FRIEND_LIST:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // Reads the same social/graph path that PB_SET_FB_TOKEN writes to, without its
                    // "/token" suffix. limit and start are parsed as integers, while show is
                    // passed through as text.
                    string path = string.Format("social/graph/{0}/{1}", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    if (reqData.ContainsKey("limit"))
                    {
                        int limit = System.Convert.ToInt32(reqData["limit"].ToString());
                        form.AddField("limit", limit);
                    }
                    if (reqData.ContainsKey("start"))
                    {
                        int start = System.Convert.ToInt32(reqData["start"].ToString());
                        form.AddField("start", start);
                    }
                    if (reqData.ContainsKey("show"))
                    {
                        form.AddField("show", reqData["show"].ToString());
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_RANDOM_PROFILES:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // Requests random lobby profiles for a user. Every filter below is optional
                    // and is sent only when its key is present.
                    string path = string.Format("lobby/{0}/{1}/random", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    if (reqData.ContainsKey("exclude_friends"))
                    {
                        // exclude_friends, limit, delta and epsilon are parsed to int, so each
                        // must be whole-number text. compare is the only filter passed through
                        // unparsed.
                        int exclude_friends = System.Convert.ToInt32(reqData["exclude_friends"].ToString());
                        form.AddField("exclude_friends", exclude_friends);
                    }
                    if (reqData.ContainsKey("limit"))
                    {
                        int limit = System.Convert.ToInt32(reqData["limit"].ToString());
                        form.AddField("limit", limit);
                    }
                    if (reqData.ContainsKey("compare"))
                    {
                        string compareStr = reqData["compare"].ToString();
                        form.AddField("compare", compareStr);
                    }
                    if (reqData.ContainsKey("delta"))
                    {
                        int delta = System.Convert.ToInt32(reqData["delta"].ToString());
                        form.AddField("delta", delta);
                    }
                    if (reqData.ContainsKey("epsilon"))
                    {
                        int epsilon = System.Convert.ToInt32(reqData["epsilon"].ToString());
                        form.AddField("epsilon", epsilon);
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_SEND_NEW_CHALLENGE:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    string oppn_mode = reqData["oppn_mode"].ToString();
                    string oppn_userid = reqData["oppn_userId"].ToString();
                    string score = reqData["score"].ToString();

                    PlayblazerManager.PB_DebugLog("**************** PB_SEND_NEW_CHALLENGE ****************");
                    // Logs the whole reqData, custom fields and bet amount included, between the
                    // two banner lines.
                    PlayblazerManager.PB_DebugLog(reqData);
                    PlayblazerManager.PB_DebugLog("*******************************************************");
                    string path = string.Format("session/challenge/{0}/{1}/new", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    // The opponent's id and mode go in the body under "oppn:" names, while the
                    // challenger's mode and id are in the path.
                    form.AddField("oppn:id", oppn_userid);
                    form.AddField("oppn:mode", oppn_mode);
                    form.AddField("score", score);

                    if (reqData.ContainsKey("custom"))
                    {
                        // custom follows the same pattern as profile attributes, but with a
                        // "custom:" prefix. For example, {"level":"3"} becomes the field
                        // "custom:level".
                        Hashtable customFields = PlayblazerManager.JsonToHashTable(reqData["custom"].ToString());
                        foreach (string key in customFields.Keys)
                        {
                            form.AddField(string.Format("custom:{0}", key), customFields[key].ToString());
                        }
                    }

                    // Only whether the key is present matters. Its value is never read, so even a
                    // value of 0 or false still sends send_notification=1.
                    if (reqData.ContainsKey ("send_notification"))
                    {
                        form.AddField ("send_notification", 1);
                    }

                    if (reqData.ContainsKey ("bet_amount"))
                    {
                        // A present bet_amount always sends two fields: bet=1 and bet_amount with
                        // the caller's text as given. Without that key, neither field is sent.
                        form.AddField ("bet", 1);
                        form.AddField ("bet_amount", reqData["bet_amount"].ToString());
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_SEND_CHALLENGE_REPLY:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // sessId and score are required as well as mode and userId.
                    string sessId = reqData["sessId"].ToString();
                    string score = reqData["score"].ToString();

                    PlayblazerManager.PB_DebugLog("**************** PB_SEND_CHALLENGE_REPLY ****************");
                    PlayblazerManager.PB_DebugLog(reqData);
                    PlayblazerManager.PB_DebugLog("*******************************************************");
                    // Here the session id comes before mode and user, as
                    // session/challenge/{sessId}/{mode}/{userId}/reply. sessId is not escaped, so
                    // it must already be safe to use in a path.
                    string path = string.Format("session/challenge/{0}/{1}/{2}/reply", sessId, mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    // The custom, send_notification and bet handling below follows the same rules
                    // as PB_SEND_NEW_CHALLENGE.
                    form.AddField("score", score);

                    if (reqData.ContainsKey ("custom"))
                    {
                        Hashtable customFields = PlayblazerManager.JsonToHashTable(reqData["custom"].ToString());
                        foreach (string key in customFields.Keys)
                        {
                            form.AddField(string.Format("custom:{0}", key), customFields[key].ToString());
                        }
                    }

                    if (reqData.ContainsKey ("send_notification"))
                    {
                        form.AddField ("send_notification", 1);
                    }

                    if (reqData.ContainsKey ("bet_amount"))
                    {
                        form.AddField ("bet", 1);
                        form.AddField ("bet_amount", reqData["bet_amount"].ToString());
                    }

                    bIsValid = true;
                    break;
                }
            case PlayblazerRequest.PB_CHECK_CHALLENGE_POSSIBLITY:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    string oppn_mode = reqData["oppn_mode"].ToString();
                    string oppn_userid = reqData["oppn_userId"].ToString();

                    // Uses the same inputs as a new challenge minus score and the optional extras.
                    // The path ends in /check instead of /new.
                    string path = string.Format("session/challenge/{0}/{1}/check", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    form.AddField("oppn:id", oppn_userid);
                    form.AddField("oppn:mode", oppn_mode);

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_USER_LEADERBOARD:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // type is required and is sent as a form field. start and limit are optional
                    // integers for paging.
                    string type = reqData["type"].ToString();
                    string path = string.Format("leaderboards/user/{0}/{1}", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    form.AddField("type", type);

                    if (reqData.ContainsKey("start"))
                    {
                        int start = System.Convert.ToInt32(reqData["start"].ToString());
                        form.AddField("start", start);
                    }
                    if (reqData.ContainsKey("limit"))
                    {
                        int limit = System.Convert.ToInt32(reqData["limit"].ToString());
                        form.AddField("limit", limit);
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_GLOBAL_LEADERBOARD:
                {
                    string type = reqData["type"].ToString();

                    // The global leaderboard is not tied to a user. Its URL is just BASE_URL +
                    // APP_ID + "/leaderboards", and only type, start and limit are read.
                    url = string.Format("{0}{1}/leaderboards", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    form.AddField("type", type);

                    if (reqData.ContainsKey("start"))
                    {
                        int start = System.Convert.ToInt32(reqData["start"].ToString());
                        form.AddField("start", start);
                    }
                    if (reqData.ContainsKey("limit"))
                    {
                        int limit = System.Convert.ToInt32(reqData["limit"].ToString());
                        form.AddField("limit", limit);
                    }

                    bIsValid = true;
                    break;
                }
            case PlayblazerRequest.PB_PUBLISH_MESSAGE:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // Posts a message through the user's own social account, named in the path by
                    // mode and userId.
                    string path = string.Format("social/publish/{0}/{1}/post", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    // The recipient fields are filled with the same mode and userId as the path,
                    // so the post is addressed to the posting user.
                    form.AddField("to:id", userId);
                    form.AddField("to:mode", mode);

                    if (reqData.ContainsKey("message"))
                    {
                        form.AddField("message", reqData["message"].ToString());
                    }

                    // Only the exact, case-sensitive text "pic-description" selects the rich
                    // template and reads picture, description, link, name and caption. Any other
                    // value, or no template key at all, falls to the else branch.
                    if (reqData.ContainsKey("template") &&
                        reqData["template"].ToString() == "pic-description")
                    {
                        form.AddField("template", "pic-description");
                        if (reqData.ContainsKey("picture"))
                        {
                            form.AddField("picture", reqData["picture"].ToString());
                        }

                        if (reqData.ContainsKey("description"))
                        {
                            form.AddField("description", reqData["description"].ToString());
                        }

                        if (reqData.ContainsKey("link"))
                        {
                            form.AddField("link", reqData["link"].ToString());
                        }

                        if (reqData.ContainsKey("name"))
                        {
                            form.AddField("name", reqData["name"].ToString());
                        }

                        if (reqData.ContainsKey("caption"))
                        {
                            form.AddField("caption", reqData["caption"].ToString());
                        }
                    }
                    else
                    {
                        // In the single-line template, any picture, description, link, name or
                        // caption keys in reqData are ignored.
                        form.AddField("template", "single-line");
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_SET_PROFILE_SCORES:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    // Sets score values on a profile. The attribs JSON is expanded into form
                    // fields, as PB_UPDATE_PROFILE does.
                    string path = string.Format("scores/profile/{0}/{1}/set", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    if (reqData.ContainsKey("attribs"))
                    {
                        Hashtable attribs = PlayblazerManager.JsonToHashTable(reqData["attribs"].ToString());
                        foreach (string key in attribs.Keys)
                        {
                            // Unlike the profile cases, keys are used as field names with no
                            // prefix. For example, {"best":120} becomes the field "best" with the
                            // value "120".
                            form.AddField(key, attribs[key].ToString());
                        }
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_REGISTER_DEVICE_TOKEN:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // device_id is required here and is sent in the body, not in the path.
                    string device_id = reqData["device_id"].ToString();

                    string path = string.Format("notifications/push/{0}/{1}/register", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);

                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    // The os field is always the fixed text "android". Nothing in reqData can
                    // change it.
                    form.AddField("os", "android");
                    form.AddField("device_id", device_id);

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_UN_REGISTER_DEVICE_TOKEN:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    // Unregistering sends only the secret key and the fixed os value. No device_id
                    // is read or sent.
                    string path = string.Format("notifications/push/{0}/{1}/unregister", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);

                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    form.AddField("os", "android");

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_CURRENT_TIME:
                {
                    // Neither this case nor PB_GET_LEAGUE_TIME reads reqData. The URL is fixed
                    // apart from BASE_URL, APP_ID and the secret key in the query string.
                    string path = string.Format("timer/current_time");
                    url = string.Format("{0}{1}/{2}?secret_key={3}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path, PlayblazerManager.SECRET_KEY);
                    form = null;

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_PROFILE_SCORES:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    string path = string.Format("scores/profile/{0}/{1}", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}?secret_key={3}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path, PlayblazerManager.SECRET_KEY);
                    form = null;

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_POST_NOTIFICATION:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    string path = string.Format("notifications/{0}/{1}/post", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);

                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    // msg and push are both required. push must be whole-number text and is sent
                    // as an int.
                    form.AddField("msg", reqData["msg"].ToString());

                    int push = System.Convert.ToInt32(reqData["push"].ToString());
                    form.AddField("push", push);

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_LEAGUE_TIME:
                {
                    string path = string.Format("leagues/current/time_remaining");
                    url = string.Format("{0}{1}/{2}?secret_key={3}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path, PlayblazerManager.SECRET_KEY);
                    form = null;

                    bIsValid = true;
                    break;
                }
            case PlayblazerRequest.PB_GET_WALLET_CURRENCY:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    string path = string.Format("wallet/{0}/{1}", mode, WWW.EscapeURL(userId));
                    // This is a read-only wallet query, so it uses the query-string secret key and
                    // leaves form null.
                    url = string.Format("{0}{1}/{2}?secret_key={3}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path, PlayblazerManager.SECRET_KEY);
                    form = null;

                    bIsValid = true;
                    break;
                }
            case PlayblazerRequest.PB_CREDIT_WALLET_CURRENCY:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    string path = string.Format("wallet/{0}/{1}/credit", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    // amount goes into the form only if it is present. The extraInfo fallback
                    // below still reads it, though.
                    if (reqData.ContainsKey("amount"))
                    {
                        form.AddField("amount", reqData["amount"].ToString());
                    }

                    // extraInfo keeps a caller-supplied note on this request object. If none is
                    // given, the amount text is stored instead. When both extraInfo and amount are
                    // missing, the fallback's ToString on null throws, and bIsValid stays false.
                    if (reqData.ContainsKey("extraInfo"))
                    {
                        extraInfo = reqData["extraInfo"].ToString();
                    } else {
                        extraInfo = reqData["amount"].ToString ();
                    }

                    bIsValid = true;
                    break;
                }
            case PlayblazerRequest.PB_DEBIT_WALLET_CURRENCY:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    string path = string.Format("wallet/{0}/{1}/debit", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    // Uses the same rules as crediting: amount is optional in the form, extraInfo
                    // comes from "extraInfo" or else from "amount", and the path ends in /debit.
                    if (reqData.ContainsKey("amount"))
                    {
                        form.AddField("amount", reqData["amount"].ToString());
                    }

                    if (reqData.ContainsKey("extraInfo"))
                    {
                        extraInfo = reqData["extraInfo"].ToString();
                    } else {
                        extraInfo = reqData["amount"].ToString ();
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_WEEKLY_RESULTS:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    // Fetches results for the last league period. The path puts the fixed
                    // "leagues/last/results" segment before mode and user.
                    string path = string.Format("leagues/last/results/{0}/{1}", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}?secret_key={3}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path, PlayblazerManager.SECRET_KEY);
                    form = null;

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_DELETE_SESSION:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    string sessionId = reqData["sessId"].ToString();

                    // The session id is stored in extraInfo as text. The same value also goes into
                    // the path unescaped, before mode and userId, so it must already be path-safe.
                    extraInfo = string.Empty + sessionId;
                    PlayblazerManager.PB_DebugLog("extraInfo := " + extraInfo);

                    string path = string.Format("session/{0}/{1}/{2}/delete", sessionId, mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    bIsValid = true;
                    break;
                }
            case PlayblazerRequest.PB_BULK_DELETE_SESSIONS:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // sessions is required and is passed through unparsed. It is both stored in
                    // extraInfo and sent as the sessions form field, so any format it needs is up
                    // to the caller.
                    string sessions = reqData["sessions"].ToString();
                    extraInfo = string.Empty + sessions;
                    PlayblazerManager.PB_DebugLog("extraInfo := " + extraInfo);

                    string path = string.Format("session/{0}/{1}/bulk_delete", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    form.AddField("sessions", sessions);

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_SEND_GIFT_REQUEST:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    string gift = reqData["gift"].ToString();

                    string path = string.Format("gifts/{0}/{1}/request/new", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    // gift is required and is sent under the "custom:gift" field name.
                    form.AddField("custom:gift", gift);

                    if (reqData.Contains("expiry"))
                    {
                        // expiry is optional but must be whole-number text when present, because
                        // it goes through Convert.ToInt32.
                        form.AddField("expiry", System.Convert.ToInt32(reqData["expiry"].ToString()));
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_GET_GIFT_REQUEST_LIST:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();

                    string path = string.Format("gifts/{0}/{1}/list", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);

                    if (reqData.ContainsKey("limit"))
                    {
                        int limit = System.Convert.ToInt32(reqData["limit"].ToString());
                        form.AddField("limit", limit);
                    }

                    if (reqData.ContainsKey("start"))
                    {
                        int start = System.Convert.ToInt32(reqData["start"].ToString());
                        form.AddField("start", start);
                    }

                    // limit and start are parsed as integers. sort is passed through as text.
                    if (reqData.Contains("sort"))
                    {
                        form.AddField("sort", reqData["sort"].ToString());
                    }

                    bIsValid = true;
                    break;
                }

            case PlayblazerRequest.PB_REPLY_GIFT_REQUEST:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // request_id and resp are required and are sent as given. gift is optional,
                    // and when present it goes out as "custom:gift", as in PB_SEND_GIFT_REQUEST.
                    string requestId = reqData["request_id"].ToString();
                    string resp = reqData["resp"].ToString();

                    string path = string.Format("gifts/{0}/{1}/request/reply", mode, WWW.EscapeURL(userId));

                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);
                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    form.AddField("request_id", requestId);
                    form.AddField("resp", resp);

                    if (reqData.Contains("gift"))
                    {
                        form.AddField("custom:gift", reqData["gift"].ToString());
                    }

                    bIsValid = true;
                    break;
                }
            case PlayblazerRequest.PB_MIGRATE_PROFILE:
                {
                    string mode = reqData["mode"].ToString();
                    string userId = reqData["userId"].ToString();
                    // The source profile is named in the path by mode and userId. The target comes
                    // from the required to_userId and to_mode keys and is sent as the "to:id" and
                    // "to:mode" fields.
                    string to_userId = reqData["to_userId"].ToString();
                    string to_mode = reqData["to_mode"].ToString();

                    string path = string.Format("profile/{0}/{1}/migrate", mode, WWW.EscapeURL(userId));
                    url = string.Format("{0}{1}/{2}", PlayblazerManager.BASE_URL, PlayblazerManager.APP_ID, path);

                    form = null;
                    form = new WWWForm();
                    form.AddField("secret_key", PlayblazerManager.SECRET_KEY);
                    form.AddField("to:id", to_userId);
                    form.AddField("to:mode", to_mode);

                    bIsValid = true;
                    break;
                }
        }
    }
}
