/*
 * Connects a device's parameter model to a browser-hosted page through a web-socket service, and
 * handles the results of the device actions that the page starts. Edits from the page open a
 * transaction on the current parameter holder, commit it, turn the changed values into JSON
 * through a filter, add virtual-block data and edit-mode flags, and push the result to the web
 * service. Communication results come back through StateChanged. It dispatches on the action type
 * to refresh the views, parse sensor lists, build certificate and test-retrieve reports, and chain
 * the steps of a connect sequence. Several fields carry state between calls: live-edit data waits
 * for the final edit, _propEnable releases the polling loops in pairAction, a counter tracks
 * pending RF-power updates, and continuations are keyed by action instance. While a block template
 * is being edited, every parameter accessor works on the template instead of the device.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BplusDotNet;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.welrilio.view;

public partial class CDeviceWeb : CDevice, ICWsController
{
    protected string _displayName;

    /// <summary>
    /// Assigned through setWebService, which can happen after construction. For that reason many
    /// sending paths test it for null and return false, or send nothing, until a page exists.
    /// </summary>
    protected IjiWebSocketService _webService;

    /// <summary>
    /// Set when the modem prompt was needed but no web service existed yet. It is cleared once the
    /// prompt has been sent, or when the prompt no longer applies.
    /// </summary>
    protected bool _pendingModemUnpluggedPrompt;

    /// <summary>
    /// The device's own parameters. getNParams returns these unless a template is being edited, and
    /// getNewParamsWithoutTemplate returns them in every case.
    /// </summary>
    protected NewDeviceParams _newParams;

    /// <summary>
    /// Maps names between their virtual-block and stored forms, and adds virtual-block content to
    /// the JSON sent to the page. It is built with this controller before setModel runs.
    /// </summary>
    protected VirtualBlockHelper _vbh;

    /// <summary>
    /// Its current template, when one is set, redirects getNParams and every accessor built on it.
    /// It also decides the result of isEditingTemplate.
    /// </summary>
    protected BlockTemplatesHelper _bth;

    /// <summary>
    /// Continuations keyed by the action instance they wait for. StateChanged looks up the ended
    /// action here after its normal handling, and a password resend entry removes itself when it
    /// fires.
    /// </summary>
    private ConcurrentDictionary<IActionParameters, Act<ActionState>> _postActionsDelegates;

    /// <summary>
    /// Starts true and is changed only through setIsLoading, which also forwards the new value to
    /// the web service when one exists.
    /// </summary>
    protected bool _isLoading = true;

    /// <summary>
    /// The filtered JSON from the most recent live edit. It is replaced by each live call and
    /// merged into the outgoing JSON, then set to null, by the next final call of sendChanges.
    /// </summary>
    protected JObject _lastChangingFiltered;

    /// <summary>
    /// The stored path of the last live-edited field. sendChanges passes it to
    /// UIChangingFilter.FilterResult when it filters what is echoed back during typing.
    /// </summary>
    protected string _lastChangingName;

    protected string _lastChangingValue;

    /// <summary>
    /// Releases the polling loops in pairAction. It is set to true when an action for this device
    /// ends, when V3GetConfig finishes, and on the early exits of LaunchGetSensors and
    /// LaunchUpdateSensorsRfPower.
    /// </summary>
    protected bool _propEnable;

    /// <summary>
    /// Holds -1 until the first RF-power run. A run sets it to the number of SetRFPower actions
    /// launched, and StateChanged decrements it once for every ended SetRFPower.
    /// </summary>
    private int _sensorsToUpdateRfPower = -1;

    /// <summary>
    /// Maps each sensor id to its last RSSI. Entries are overwritten but not removed here: a sensor
    /// missing from a new scan keeps its key with DeviceState.RSSI_NONE as the value.
    /// </summary>
    private Dictionary<string, float> _currentBridgeBoxSensors = new Dictionary<string, float>();

    /// <summary>
    /// Is 0, or 2 once any sensor reported a reduction. When the last sensor result arrives with a
    /// non-zero value, a SetRFPower at that level is launched for the box itself.
    /// </summary>
    private int _updatedRfPower;

    /// <summary>
    /// Lines of the RF-power summary, appended one per finished SetRFPower. The text is shown once,
    /// after the next sensor list arrives, and is then emptied.
    /// </summary>
    private string _sensorsUpdateRfPowerResult;

    public bool _isSaving;

    /// <summary>
    /// With no device, init skips the parameter conversion and the unattended handler, but it still
    /// registers the view id and the application listener.
    /// </summary>
    public CDeviceWeb()
    {
        init(null);
    }

    public CDeviceWeb(string deviceId)
    {
        // createFromDescUid can return null for an id it cannot resolve. In that case a bare
        // device is created with the same id, so init receives a model either way.
        com.zalrenex.welrilio.model.IJIDevice ijIDevice = com.zalrenex.welrilio.model.IJIDevice.createFromDescUid(deviceId);
        if (ijIDevice == null)
        {
            ijIDevice = new com.zalrenex.welrilio.model.IJIDevice(deviceId);
        }
        init(ijIDevice);
    }

    public CDeviceWeb(com.zalrenex.welrilio.model.IJIDevice device)
    {
        init(device);
    }

    protected void init(com.zalrenex.welrilio.model.IJIDevice device)
    {
        // The dictionary and the helpers exist before setModel runs, because later calls in this
        // method reach getNParams, which reads the templates helper.
        _postActionsDelegates = new ConcurrentDictionary<IActionParameters, Act<ActionState>>();
        _vbh = new VirtualBlockHelper(this);
        _bth = new BlockTemplatesHelper(this);
        // setModel calls expertChanged while _newParams is still null, so that first call does
        // nothing. The explicit expertChanged call further down is the one that pushes the level.
        setModel(device);
        if (device != null)
        {
            // Devices still holding old-style parameters are converted once: a NewDeviceParams is
            // created and the templated values are copied across.
            _newParams = device.getCurrentParams() as NewDeviceParams;
            if (_newParams == null)
            {
                // The new holder is built from _deviceModel, which setModel has just assigned.
                // getTemplatedParams then resolves to this new holder, so the old templated values
                // are copied into it.
                _newParams = new NewDeviceParams(_deviceModel);
                getTemplatedParams().fromOldTemplatedParams(_deviceModel.getCurrentParams().getTemplatedParams());
            }

            // Toggling unattended mode commits and pushes the pending transaction as a final
            // change, not a live one.
            _newParams.UnattendedChanged += OnUnattendedChanged;
        }

        // The expert level is pushed into the parameters as the "//adv" application state before
        // any UI is built.
        expertChanged(value: true);
        // Registration comes after the parameters are set up, so a lookup through the services
        // finds this controller with its parameters already in place.
        ControllerServices.getInstance().addAvailableDevice(getUniqueViewId(), this);
        ControllerServices.getInstance().getApplication().AddListener(this);
    }

    /// <summary>
    /// Unlike getNParams, this ignores any template being edited and returns the device's own
    /// parameters.
    /// </summary>
    public NewDeviceParams getNewParamsWithoutTemplate()
    {
        return _newParams;
    }

    /// <summary>
    /// While a block template is being edited, every accessor below works on the template's
    /// parameters instead of the device's own parameters.
    /// </summary>
    public NewDeviceParams getNParams()
    {
        if (_bth.getCurrent() != null)
        {
            return _bth.getCurrent();
        }

        return _newParams;
    }

    /// <summary>
    /// The as cast yields null when the templated parameters are of another type. getFieldRegex
    /// checks for that null.
    /// </summary>
    public NewTemplatedParams getTemplatedParams()
    {
        return getNParams().getTemplatedParams() as NewTemplatedParams;
    }

#pragma warning disable CS0618 // Type or member is obsolete
    /// <summary>
    /// Every transaction in this class is opened and committed on the holder returned here, so
    /// transactions follow the same template redirection as getNParams.
    /// </summary>
    public IParamsHolder getParams()
    {
        return getNParams().getTemplatedParams().getParamsHolder();
    }
#pragma warning restore CS0618 // Type or member is obsolete

    public BlockTemplatesHelper getTemplatesHelper()
    {
        return _bth;
    }

    public bool isEditingTemplate()
    {
        return _bth.getCurrent() != null;
    }

    /// <summary>
    /// The base class is disposed first. The web service is disposed only if one was ever assigned.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        if (_webService != null)
        {
            _webService.Dispose();
        }
    }

    /// <summary>
    /// Commits the transaction currently open on the holder and sends it with changing set to
    /// false. Any live-edit data still pending is therefore merged and flushed in the same send.
    /// </summary>
    private void OnUnattendedChanged(object ?sender, EventArgs ?e)
    {
        ITransaction ?transaction = getParams().commitTransaction();
        sendChanges(transaction, null, false);
    }

    /// <summary>
    /// The base class's view factory hook. The view is created by ViewServices as a web view, and
    /// getWebView casts it back to that type.
    /// </summary>
    protected override IVDevice createView()
    {
        return ViewServices.getInstance().CreateWebView();
    }

    /// <summary>
    /// Returns null when the view is not a WebView. The callers use null-conditional access, so
    /// they skip their browser work in that case.
    /// </summary>
    private WebView? getWebView()
    {
        return _view as WebView;
    }

    private void clickSystemButton()
    {
        // The script clicks the first button inside the element with id "system". Its optional
        // chaining makes the script do nothing when that element or its button is missing.
        getWebView()?.GetBrowserInstance().ExecuteScriptAsync("document.getElementById(\"system\")?.getElementsByTagName(\"button\")[0]?.click()");
    }

    public IjiWebSocketService getWebService()
    {
        return _webService;
    }

    public void setWebService(BaseWebService webService)
    {
        // Assigning the web service may be the first moment a deferred modem prompt can be shown.
        _webService = (IjiWebSocketService)webService;
        TryFlushPendingModemUnpluggedPrompt();
    }

    public override void setIsEditing(bool p)
    {
        // Re-setting the same editing state is ignored, which avoids a full enabled-state refresh.
        if (p == _isEditing)
        {
            return;
        }

        // The base call runs first, so _isEditing already holds the new value when the
        // enabled-state refresh reads it.
        base.setIsEditing(p);
        doUIEnabledChanged(null);
    }

    public override void setMeasures(MemoryFile[] data, bool forceShowRaw)
    {
        base.setMeasures(data, forceShowRaw);
    }

    /// <summary>
    /// Left empty, so the base class's view-detail step does nothing for this controller.
    /// </summary>
    protected override void initViewDetails(bool firstInit)
    {
    }

    public override void setIsLoading(bool value)
    {
        // The flag is stored even when no web service exists, so getIsLoading reflects it. The
        // service is told only when one is present.
        _isLoading = value;
        if (_webService != null)
        {
            _webService.SetIsLoading(value);
        }
    }

    public bool getIsLoading()
    {
        return _isLoading;
    }

    public override void refreshParamsView()
    {
        doUIReplace(null);
    }

    public override void refreshStateView()
    {
        // The parameters are told about the state change first, so the messages and state sent
        // afterwards come from updated values. Without a web service only this first step runs.
        getNParams().OnStateChanged();
        if (_webService != null)
        {
            _webService.updateMessages();
            _webService.SendUpdatedState();
            _webService.SendUpdatedConfigState();
        }
    }

    public bool canUpgradeToBlockMode()
    {
        // Without explicit authorization, upgrading to block mode needs an expert level above 2.
        // In every case, a templates variant and block-mode firmware are also required.
        if (!_deviceModel.getBlockUpgradeAuthorize())
        {
            if (ControllerServices.getInstance().getApplication().getExpertMode() <= 2)
            {
                return false;
            }
        }

        if (!string.IsNullOrEmpty(getNParams().getTemplatedParams().getTemplatesVariant()))
        {
            return DeviceInformations.isBlockModeFirmware(getDeviceModel().getDeviceState().FirmwareRevision);
        }

        return false;
    }

    public bool canDowngradeToTemplateMode()
    {
        // The reverse of the last step of canUpgradeToBlockMode: no templates variant, together
        // with block-mode firmware. No expert-level or authorization check applies in this
        // direction.
        return string.IsNullOrEmpty(getNParams().getTemplatedParams().getTemplatesVariant()) && DeviceInformations.isBlockModeFirmware(getDeviceModel().getDeviceState().FirmwareRevision);
    }

    public void updateTemplateVariant(string variant)
    {
        // When the variant is unchanged, nothing is reset and nothing is resent.
        if (getNParams().getTemplatedParams().getTemplatesVariant() != variant)
        {
            // Clearing the variant (moving to block mode) authorizes the block upgrade for this
            // device. The templates, files and configuration are then reset.
            if (variant == null)
            {
                _deviceModel.setBlockUpgradeAuthorize(value: true);
            }

            ((NewTemplatedParams)getNParams().getTemplatedParams()).setTemplatesVariant(variant);
            ((NewTemplatedParams)getNParams().getTemplatedParams()).reset();
            getNParams().clearFiles();
            getNParams().clearConfiguration(reinit: true);
            doUIReplace(null);
        }
    }

    public bool doUIReplace(string? ack)
    {
        if (_webService != null)
        {
            // The whole parameter tree is resent here. The virtual blocks and edit-mode flags are
            // applied in the same order as in the incremental paths so that the UI stays
            // consistent.
            JObject fromJson = getTemplatedParams().toJson(UIReplaceFilter.GetInstance(isEditingTemplate()));
            // sendDiff is false here because the page receives a full replacement rather than a
            // difference.
            _vbh.updateDataWithVirtual(fromJson, sendDiff: false);
            UIReplaceFilter.updateBlocksAndFamilies(fromJson);
            UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateBlocks(fromJson, _isEditing);
            UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateFields(fromJson, _isEditing, !isLoadedDevice(), isDeviceForcedOff(), clearExtraFields: false, null, ControllerServices.getInstance().getApplication().getExpertMode());
            bool result = _webService.doUIReplace(fromJson, ack);
            // The render just sent may be the first one since the web service appeared, so a
            // deferred modem prompt is shown now.
            TryFlushPendingModemUnpluggedPrompt();
            return result;
        }

        // With no web service there is nothing to draw, and the device view stops waiting for a
        // loaded device.
        _showOnlyAfterDeviceLoaded = false;
        return false;
    }

    public bool doUIEnabledChanged(string? ack)
    {
        // Sends a change, not a replace. The payload is built with the edit-mode filter instead of
        // the replace filter, so it carries the enabled flags for the whole tree.
        if (_webService != null)
        {
            JObject fromJson = getTemplatedParams().toJson(UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()));
            _vbh.updateDataWithVirtual(fromJson, sendDiff: false);
            UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateBlocks(fromJson, _isEditing);
            // clearExtraFields: true re-applies the enabled state to every field, because this call runs only
            // when the editing mode flips.
            UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateFields(fromJson, _isEditing, !_deviceModel.isLoadedDevice(), isDeviceForcedOff(), clearExtraFields: true, null, ControllerServices.getInstance().getApplication().getExpertMode());
            return _webService.doUIChange(fromJson, ack);
        }

        return false;
    }

    public bool doDeleteBlock(string blockName, string? ack)
    {
        IParamsHolder paramsHolder = getParams();
        paramsHolder.beginTRansaction(TransactionOrigin.UI);
        // The transaction is committed even when removeBlock found nothing. In that case the
        // method returns false and sends nothing.
        bool removed = getTemplatedParams().removeBlock(blockName);
        ITransaction ?transaction = getParams().commitTransaction();
        if (removed)
        {
            // Only what this transaction changed is serialized, using the same add-block filter as
            // doUIAddBlock. The page therefore receives the removal as a difference.
            JObject fromJson = getTemplatedParams().toJson(new UIAddBlockFilter(transaction, isEditingTemplate()));
            _vbh.updateDataWithVirtual(fromJson, sendDiff: true);
            UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateBlocks(fromJson, _isEditing);
            UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateFields(fromJson, _isEditing, !_deviceModel.isLoadedDevice(), isDeviceForcedOff(), clearExtraFields: false, null, ControllerServices.getInstance().getApplication().getExpertMode());
            return _webService.doUIChange(fromJson, ack);
        }

        return false;
    }

    private System.Text.RegularExpressions.Regex getFieldRegex(string fieldPath)
    {
        // The pattern is read from the field's "tags.regex" value, found at the field path
        // followed by ":tags.regex". Any exception, including one from an invalid pattern, yields
        // null, and null means doChange does no filtering.
        try
        {
            NewTemplatedParams ?newTemplatedParams = getTemplatedParams();
            object ?regexTag = ((newTemplatedParams != null) ? newTemplatedParams.getValue(fieldPath + ":tags.regex", false) : null);
            string pattern = regexTag as string;
            if (!string.IsNullOrEmpty(pattern))
                return new System.Text.RegularExpressions.Regex(pattern);
        }
        catch
        {
        }
        return null;
    }

    private bool isWholeValuePattern(string pattern)
    {
        if (string.IsNullOrEmpty(pattern))
            return false;
        bool hasStart = pattern.Contains('^');
        bool hasEnd = pattern.Contains('$');
        // A pattern counts as a whole-value pattern when it has an anchor (^ or $), a group, an
        // alternation, or a \b; for example "^[0-9]+$" or "(a|b)". A bare character class such as
        // "[0-9A-F]" counts as per-character.
        return ((!hasStart && !hasEnd && !pattern.Contains('(') && !pattern.Contains(')') && !pattern.Contains('|')) ? pattern.Contains("\\b") : true);
    }

    private string sanitizeValue(System.Text.RegularExpressions.Regex rx, string candidate, out bool changed)
    {
        changed = false;
        // A null candidate passes through as null and changed stays false, so a cleared field is
        // never flagged as sanitized.
        if (candidate == null) {
            return null;
        }

        // The pattern text is read back from the Regex, so the same anchor test can be run on it.
        string pattern = rx.ToString();
        // A whole-value pattern either keeps the candidate unchanged or replaces it with an empty
        // string. Nothing is trimmed piece by piece.
        if (isWholeValuePattern(pattern))
        {
            bool matches = rx.IsMatch(candidate);
            changed = !matches;
            if (!matches)
            {
                return string.Empty;
            }

            return candidate;
        }

        // A per-character pattern is tested against each character alone. For example, with
        // "[0-9]" the input "12a3" becomes "123" and changed is set to true.
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(candidate.Length);
        int i = 0;
        for (; i < candidate.Length; i++)
        {
            char c = candidate[i];
            // Each character is matched as a one-character string. For a pattern with an anchor, a
            // group or an alternation this loop is not reached, because the branch above has
            // already returned.
            if (rx.IsMatch(c.ToString()))
            {
                stringBuilder.Append(c);
                continue;
            }

            changed = true;
        }

        return stringBuilder.ToString();
    }

    public bool doChange(string changeName, string ?changeValue, string ?ack = null, bool changing = false)
    {
        IParamsHolder paramsHolder = getParams();
        // The transaction opens before the name is remapped and before sanitizing, and it stays
        // open through setValue. What gets stored is therefore the sanitized value.
        paramsHolder.beginTRansaction(TransactionOrigin.UI);
        string name = changeName;
        // The name is remapped from the virtual-block form before the regex lookup and the
        // setValue call, because both work on the stored field path. The original name is kept for
        // specialChangeForVirtualBloc.
        changeName = _vbh.updateNameForVirtualBloc(changeName);
        // Use the regex from the field definition, not from the user input.
        var filterRegex = getFieldRegex(changeName);
        bool changed = false;
        if (filterRegex != null) {
            // When no regex is defined, the value is stored unchanged and changed stays false, so
            // no corrective payload is sent.
            var sanitized = sanitizeValue(filterRegex, changeValue, out changed);
            if (changed) {
                System.Diagnostics.Trace.TraceWarning(
                    $"Field '{changeName}' contained characters not matching tags.regex. Value sanitized before save.");
            }
            changeValue = sanitized;
        }
        getTemplatedParams().setValue(changeName, changeValue, true);

        // If the value was sanitized, push the corrected value to the browser
        // so the displayed value matches the stored value.
        ITransaction ?transaction = getParams().commitTransaction();
        // The corrective payload is sent only when sanitizing altered the value, and it is sent
        // before sendChanges. It addresses blocks[first segment][second segment].value, so a path
        // without a dot sends nothing.
        if (changed && _webService != null) {
            var updatePayload = new JObject();
            // For example, "b1.x" produces {"blocks":{"b1":{"x":{"value":…}}}}. A deeper path such
            // as "b1.g.x" uses only "b1" and "g".
            var pathParts = changeName.Split('.');
            if (pathParts.Length >= 2) {
                var blocks = new JObject();
                var blockObj = new JObject();
                var paramObj = new JObject();
                paramObj["value"] = changeValue;
                blockObj[pathParts[1]] = paramObj;
                blocks[pathParts[0]] = blockObj;
                updatePayload["blocks"] = blocks;
                _webService.doUIChange(updatePayload, null);
            }
        }

        // Only live edits record the last field and value. sendChanges then uses them to filter
        // what is echoed back while the user is still typing.
        if (changing)
        {
            _lastChangingName = changeName;
            _lastChangingValue = changeValue;
        }
        _vbh.specialChangeForVirtualBloc(name, changeValue, changing);
        // The result is that of sendChanges. An edit that produced no changes and left no live
        // data pending therefore returns false.
        return sendChanges(transaction, ack, changing);
    }

    public JObject getTransactionChanged(ITransaction trans, bool updateWithEditingAndLoaded)
    {
        // An empty transaction yields an empty object, not null, so callers can merge into it
        // safely.
        if (trans.changedValues().Count == 0)
        {
            return new JObject();
        }

        // The filter is kept in a variable because it gathers extras while toJson runs. Those
        // extras are then passed to updateFields, so toJson must come first.
        UIchangeFilter uIchangeFilter = new UIchangeFilter(trans, isEditingTemplate());
        JObject ?transactionChanged = getTemplatedParams().toJson(uIchangeFilter);
        _vbh.updateDataWithVirtual(transactionChanged, sendDiff: true);
        UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateBlocks(transactionChanged, _isEditing);
        UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateFields(transactionChanged, _isEditing, !_deviceModel.isLoadedDevice(), isDeviceForcedOff(), clearExtraFields: false, uIchangeFilter.getExtras(), ControllerServices.getInstance().getApplication().getExpertMode());

        // The returned JSON is fed through the same virtual-block and edit-mode steps as the full
        // paths, so a difference matches the form of a full render.
        return transactionChanged;
    }

    public void updateTransactionChangedWithLastChanging(JObject ?changed, JObject ?lastChanging)
    {
        // sendChanges passes _lastChangingFiltered as lastChanging. Removing paths from the field
        // therefore removes them from the same object that is merged next.
        if (lastChanging != null && lastChanging.Count > 0)
        {
            // Paths already present in the new change set are removed from the pending live-edit
            // data before the merge, so the newer values win.
            List<string> jsonPaths = JsonUtilities.getJsonPaths(_lastChangingFiltered, null);
            jsonPaths = JsonUtilities.containsJsonPaths(changed, jsonPaths);
            JsonUtilities.removeJsonPaths(_lastChangingFiltered, jsonPaths);

            changed.Merge(lastChanging);
        }
    }

    /// <summary>
    /// Envoi les modification souhaité au firmware de l'appareil et met a jours les donnée gérée par "_deviceModel"
    /// </summary>
    /// <param name="trans">l'ensemble des modification a appliquer </param>
    /// <param name="ack">unique ID pour la detection d'erreur , null pour pas de notification en retour </param>
    /// <param name="changing">indique si l'on est en train de modifier en "live" (ne passe en mode "définitif" que lors du "DoChange" de fin) </param>
    /// <returns></returns>
    public bool sendChanges(ITransaction trans, string ?ack, bool changing)
    {
        // An empty transaction still goes through on a final edit when earlier live edits left
        // filtered changes pending. Those changes must be merged and flushed once.
        if (trans.changedValues().Count <= 0)
        {
            if (changing)
            {
                return false;
            }

            JObject ?lastChangingFiltered = _lastChangingFiltered;
            if (lastChangingFiltered == null || lastChangingFiltered.Count <= 0)
            {
                return false;
            }
        }

        // A final call with an empty transaction still reaches this line when live data is
        // pending. getTransactionChanged then returns an empty object, and the merge fills it.
        JObject fromJson = getTransactionChanged(trans, !changing);
        // During a live edit the filtered result is remembered. On the final call it is merged
        // into the outgoing JSON and then cleared, so it is sent exactly once.
        if (changing)
        {
            _lastChangingFiltered = UIChangingFilter.FilterResult(fromJson, _lastChangingName);
        }
        else
        {
            // Each live call replaces the remembered object instead of adding to it. After live
            // edits "1" and then "12", only the second filtered result is merged here.
            updateTransactionChangedWithLastChanging(fromJson, _lastChangingFiltered);
            _lastChangingFiltered = null;
        }

        if (_webService != null)
        {
            // Without a web service the live-edit bookkeeping above still happens, but nothing is
            // sent and false is returned.
            return _webService.doUIChange(fromJson, ack);
        }

        return false;
    }

    public string doUIAddBlock(string blockTypeName, string ?ack, string newBlockInput, string outputLinked, bool sendChanges)
    {
        // The guard applies only when changes must be sent. A caller that passes sendChanges false
        // may add a block with no web service attached.
        if (_webService == null & sendChanges)
        {
            return null;
        }

        IParamsHolder paramsHolder = getParams();
        paramsHolder.beginTRansaction(TransactionOrigin.UI);
        // The generated block name is also the return value. With sendChanges set to false, the
        // transaction opened above is left uncommitted here.
        string blockName = getTemplatedParams().addBlock(blockTypeName);
        // A block created as the target of an output link is made visible, and its input is wired
        // to that output inside the same transaction.
        if (newBlockInput != null && outputLinked != null)
        {
            ((NewParamsHolder)getParams()).getBlocks()[blockName].setBlockVisibility(true);
            // For example, a new block "b3" with input "In1" and linked output "b2.Out" gets
            // "b3.In1" set to "b2.Out".
            getTemplatedParams().setValue($"{blockName}.{newBlockInput}", outputLinked, true);
        }

        if (sendChanges)
        {
            ITransaction ?trans = getParams().commitTransaction();
            // Like doDeleteBlock, this sends only what the transaction changed, through the
            // add-block filter.
            JObject fromJson = getTemplatedParams().toJson(new UIAddBlockFilter(trans, isEditingTemplate()));
            _vbh.updateDataWithVirtual(fromJson, sendDiff: true);
            UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateBlocks(fromJson, _isEditing);
            UIEditModeFilter.getInstance(edit: true, isLoadedDevice(), isEditingTemplate()).updateFields(fromJson, _isEditing, !_deviceModel.isLoadedDevice(), isDeviceForcedOff(), clearExtraFields: false, null, ControllerServices.getInstance().getApplication().getExpertMode());
            _webService.doUIChange(fromJson, ack);
        }

        return blockName;
    }

    public string getPopupOpen(string fieldName)
    {
        // Returns null when the field has no definition or no non-empty "popupOpen" tag. The field
        // name is translated from its UI form before the prefix is taken, and the result is
        // translated back to UI form.
        IFieldInfoWithContext fieldInfo = getParams().getDefinition(fieldName);
        if (fieldInfo != null)
        {
            string popup = (fieldInfo.hasTags() ? fieldInfo.getTags().gets("popupOpen", fieldInfo.getMathContext()) : null);
            if (!string.IsNullOrEmpty(popup))
            {
                fieldName = InOutController.translateVirtualFromUi(fieldName);
                int dotIndex = fieldName.IndexOf('.');
                // A popup name without a dot is made relative to the field's block. For example,
                // field "b1.x" with popup "p" gives "b1.p", while popup "c.p" is used unchanged.
                string prefix = ((dotIndex > 0 && popup.IndexOf('.') < 0) ? fieldName.Substring(0, dotIndex + 1) : "");
                return InOutController.translateVirtualToUi(prefix + popup);
            }
        }

        return null;
    }

    public string getPopupClose(string fieldName)
    {
        IFieldInfoWithContext fieldInfo = getParams().getDefinition(fieldName);
        // Applies only to fields tagged "popupClose" that belong to a group. The method returns
        // the group path where the walk stopped: the popup group when one is found, otherwise the
        // outermost group reached.
        if (fieldInfo != null && fieldInfo.hasTags() && fieldInfo.getTags().getb("popupClose", fieldInfo.getMathContext()) && fieldInfo.getGroupName() != null)
        {
            int dotIndex = fieldName.IndexOf('.');
            // The prefix keeps the dot, so field "b1.x" in group "g" starts the walk at "b1.g".
            string prefix = ((dotIndex > 0) ? fieldName.Substring(0, dotIndex + 1) : "");
            string popupName = null;
            string groupPath = prefix + fieldInfo.getGroupName();
            // The loop walks up the parent groups until it finds one whose control type is
            // "popup", or until there is no further parent.
            while (popupName == null)
            {
                IFieldInfoWithContext groupInfo = getParams().getDefinition(groupPath);
                if (groupInfo.getControlType() == "popup")
                {
                    popupName = groupPath;
                    break;
                }

                if (string.IsNullOrEmpty(groupInfo.getGroupName()))
                {
                    break;
                }

                // Every parent name is joined to the same block prefix, so the walk stays within
                // the field's block.
                groupPath = prefix + groupInfo.getGroupName();
            }

            return groupPath;
        }

        return null;
    }

    public string doUIAddBlock(string blockTypeName, string? ack)
    {
        // The short form sends the changes and sets no input link.
        return doUIAddBlock(blockTypeName, ack, null, null, true);
    }

    public bool pairAction(string actionName, string ? ackId, string ?data)
    {
        // Handles two requests from the pairing page, chosen by the data text. Each replies with a
        // SET_PAIR_DEVICES message (or MODAL_SHOW) that carries the ack id. Any other data returns
        // false without sending a reply.
        bool handled = false;
        JObject ?message = new JObject();
        JsonUtilities.updateJPropertyString(message, "id", actionName);
        JsonUtilities.updateJPropertyString(message, "type", "SET_PAIR_DEVICES");
        // Lines are split before the data kind is known. In the RF-power branch, line 0 is the
        // command header and each later line is "sensor<TAB>rssi dBm…".
        string[] lines = data.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        if (data == "resfreshDevices")
        {
            // The flag is cleared before the scan starts, so the loop below waits for the release
            // from StateChanged, or from the early path of LaunchGetSensors.
            _propEnable = false;
            LaunchGetSensors();
            // The calling thread is blocked, polling every 2 s, until StateChanged or the
            // no-action path sets _propEnable.
            while (!_propEnable)
            {
                Thread.Sleep(2000);
            }

            // The dictionary has been filled by the GetSensors branch of StateChanged before
            // _propEnable was released. It may still contain sensors from earlier scans, marked
            // with RSSI_NONE.
            Dictionary<string, float> sensors = getCurrentBridgeBoxSensors();
            string sensorsText = null;
            if (sensors.Count > 0)
            {
                int remaining = sensors.Count;
                foreach (KeyValuePair<string, float> item in sensors)
                {
                    // Every row except the last ends with CRLF. Columns are: 0, RF image, "value
                    // dBm", id, id.
                    if (remaining == 1)
                    {
                        // A sensor with RSSI -70, for example, gives "0\t<image>\t-70
                        // dBm\t<id>\t<id>\t". The number is formatted with float.ToString, so its
                        // decimal separator depends on the current culture.
                        sensorsText = sensorsText + "0\t" + DeviceState.getRfImage(item.Value) + "\t" + item.Value.ToString() + " dBm\t" + item.Key + "\t" + item.Key + "\t";
                    }
                    else
                    {
                        sensorsText = sensorsText + "0\t" + DeviceState.getRfImage(item.Value) + "\t" + item.Value.ToString() + " dBm\t" + item.Key + "\t" + item.Key + "\t\r\n";
                    }

                    remaining--;
                }
            }

            JsonUtilities.updateJPropertyString(message, "data", sensorsText);
            handled = true;
        }
        else if (data.StartsWith("refreshRFPower"))
        {
            string[] sensorNames = new string[lines.Length - 1];
            float[] rssi = new float[sensorNames.Length];
            for (int i = 1; i < lines.Length; i++)
            {
                string[] columns = lines[i].Split('\t');
                sensorNames[i - 1] = columns[0];
                // An empty RSSI column becomes -200, which is a placeholder below any real
                // reading.
                if (columns[1] != "")
                {
                    // The text before the first space is parsed with the invariant culture, so
                    // "-70.5 dBm" gives -70.5 whatever the user's locale.
                    rssi[i - 1] = float.Parse(columns[1].Split(' ')[0], CultureInfo.InvariantCulture);
                }
                else
                {
                    rssi[i - 1] = -200f;
                }
            }

            _propEnable = false;
            if (!LaunchUpdateSensorsRfPower(sensorNames, rssi))
            {
                // When nothing was launched, the reply becomes a modal with the "nothing to do"
                // text. The loop below then ends at once, because _propEnable is already set.
                JsonUtilities.updateJPropertyString(message, "type", "MODAL_SHOW");
                JsonUtilities.updateJPropertyString(JsonUtilities.getOrCreateProperty(message, "data"), "message", TranslationManager.Default.t("CBridgeBox_UpdateRfPower_NothingToDo"));
            }

            while (!_propEnable)
            {
                Thread.Sleep(2000);
            }

            handled = true;
        }

        if (handled)
        {
            JsonUtilities.updateJPropertyString(message, "ackId", ackId);
            _webService.SendText(message.ToString());
        }

        return handled;
    }

    public void LaunchGetSensors()
    {
        // Firmware at revision 3 or lower cannot list visible sensors, so the user is only
        // informed and no listener is registered.
        if (_deviceModel.getDeviceState().FirmwareRevision <= 3m)
        {
            _view.showInformations(TranslationManager.Default.t("CBridgeBox_NoGetSensors_Text"), TranslationManager.Default.t("CBridgeBox_NoGetSensors_Title"), false);
            _propEnable = true;
        }
        else
        {
            // The view stays disabled until StateChanged handles the GetSensors result, or until
            // the action ends for this device.
            _view.setEnabled(p: false);
            CommunicationManager.Instance.addStateChangeListener(this);
            // The listener is registered before the action is launched, so its state events reach
            // this controller.
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_GetWijiBoxVisibleSensors());
        }
    }

    public Dictionary<string, float> getCurrentBridgeBoxSensors()
    {
        return _currentBridgeBoxSensors;
    }

    public bool LaunchUpdateSensorsRfPower(string[] sensors, float[] rssi)
    {
        _view.setEnabled(p: false);
        // The array is indexed like sensors, and the RSSI values go into building it. Its entry
        // for a sensor is null when that sensor needs no change.
        SetRFPower[] actions = CommunicationServices.getInstance().GetAction_BridgeBoxUpdateSensorsRfPower(rssi);
        // The counters and the summary text are reset for this run. StateChanged adds one summary
        // line for every SetRFPower that ends.
        _sensorsToUpdateRfPower = 0;
        _updatedRfPower = 0;
        _sensorsUpdateRfPowerResult = string.Empty;
        int launched = 0;
        WijiCom wijiCom = null;
        for (int i = 0; i < sensors.Length; i++)
        {
            // A null action means that sensor needs no power change, and it is not counted.
            if (actions[i] == null)
            {
                continue;
            }

            // The link is chosen once, for the first real action. When the current link is this
            // box itself, the first active access point found is used instead.
            if (launched == 0)
            {
                if (CommunicationManager.Instance.getCurrentWijiComSn() == _deviceModel.getDeviceId())
                {
                    string[] communications = ControllerServices.getInstance().getApplication().getCommunications();
                    foreach (string item in communications)
                    {
                        if (DeviceInformations.isAccessPoint(item))
                        {
                            wijiCom = CommunicationManager.Instance.getWijiComFromSerialNumber(item);
                            if (wijiCom != null && !wijiCom.IsActive)
                            {
                                wijiCom = null;
                            }

                            if (wijiCom != null)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    wijiCom = CommunicationManager.Instance.getCurrentWijiCom();
                }

                // The listener is added once per run, together with the first action launched.
                CommunicationManager.Instance.addStateChangeListener(this);
            }

            launched++;
            // Every action in the run uses the link chosen for the first one, together with its
            // own sensor name.
            CommunicationServices.getInstance().LaunchAction(actions[i], sensors[i], wijiCom);
        }

        // The counter is decremented in StateChanged for each finished SetRFPower. When it reaches
        // zero, the follow-up runs.
        _sensorsToUpdateRfPower = launched;
        if (launched != 0)
        {
            return true;
        }

        // With nothing launched, the view is re-enabled and _propEnable is set, so the waiting
        // loop in pairAction exits at once.
        _view.setEnabled(p: true);
        _propEnable = true;
        return false;
    }

    public override void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
    {
        // Receives every communication event. Finished events for this device are dispatched by
        // action type. Ended SetRFPower events are counted whatever their device. Ended events for
        // this device then release the view and the wait in pairAction, and a continuation
        // registered for the action instance runs last.
        bool isForMe = true;
        try
        {
            // An event concerns this device when it comes from the access point with this id (no
            // sensor), or from a sensor with this name. If this check throws, the event is treated
            // as this device's.
            isForMe = (_deviceModel != null && sensor == null && com.GetCurrentAccessPointState().SerialNumber == _deviceModel.getDeviceId()) || (sensor != null && sensor.SensorName == _deviceModel.getDeviceId());
        }
        catch (Exception ex)
        {
            Trace.TraceError("Error on CBridgeBox StateChanged IsForme : " + ex);
        }

        try
        {
            if (isForMe)
            {
                if (CommunicationServices.TAG_RestoreReadWrite.Equals(action.getTag()))
                {
                    // The battery-gauge reset is only logged. It is logged as critical when the
                    // state is at or beyond Finished, and as informational otherwise.
                    INFOLOG.TraceEvent((state >= ActionState.Finished) ? TraceEventType.Critical : TraceEventType.Information, 1, "Battery Gauge reset on " + _deviceModel.getDeviceId() + " : " + state);
                }

                if (state == ActionState.Finished)
                {
                    // Both casts stay null when the action is not a SendCommands or the result is
                    // not a string array. The composite search below may then fill them in.
                    SendCommands ?sendCommands = action as SendCommands;
                    string[] ?commandResults = result as string[];
                    try
                    {
                        // For a composite action tagged with a string, the first SendCommands
                        // child that has the same tag is used, and its slot in the object[] result
                        // supplies the command output.
                        if (sendCommands == null && action is CompositeActionParameters && result is object[] && action.getTag() is string)
                        {
                            string tag = (string)action.getTag();
                            for (int i = 0; i < ((CompositeActionParameters)action).getActionParameters().Length; i++)
                            {
                                if (((CompositeActionParameters)action).getActionParameters()[i] is SendCommands && tag.Equals(((CompositeActionParameters)action).getActionParameters()[i].getTag()))
                                {
                                    sendCommands = (SendCommands)((CompositeActionParameters)action).getActionParameters()[i];
                                    commandResults = (string[])((object[])result)[i];
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    // Every GetSensorState except the shared GetSensorState.date instance is
                    // applied to the device.
                    if (action is GetSensorState && action != GetSensorState.date)
                    {
                        ApplyGetSensorStateResult(com, sensor, result);
                    }

                    // After a firmware update the configuration is saved locally when
                    // getUpgradeConfigAction(0m) returns an action. The return that follows skips
                    // treatConnectSequence, the view release and the continuation lookup further
                    // down.
                    if (action.getName() == "updateFirmware")
                    {
                        refreshStateView();
                        if (getUpgradeConfigAction(0m) != null)
                        {
                            SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), DateTime.Now, false, false);
                        }

                        return;
                    }

                    if (action.getName() == "RecOn")
                    {
                        // Recording turned on clears the forced-off flag before both views are
                        // refreshed, so the page no longer shows the device as forced off.
                        _deviceModel.setIsForcedOff(false);
                        refreshStateView();
                        refreshParamsView();
                        if (action is CompositeActionParameters && result is object[])
                        {
                            CommunicationManager.retreatCompositeParametersState(com, sensor, action, state, result, this);
                        }
                    }
                    else if (action.getName() == "ModbusReadActionParameters")
                    {
                        // Only a string result is shown. Any other result type is ignored.
                        if (result is string)
                        {
                            _view.showInformations((string)result, TranslationManager.Default.t("ModbusSlave_TestResult_Title"), false);
                        }
                    }
                    else if (action is GetFileBase && "ReadLogs".Equals(action.getName()) && result is MemoryFile[])
                    {
                        try
                        {
                            MemoryFile[] logFiles = (MemoryFile[])result;
                            // Each log file is written under its file name only. An exception
                            // stops the loop and is swallowed, so files after a failing one are
                            // not written.
                            foreach (MemoryFile ?memoryFile in logFiles)
                            {
                                DeviceUtilities.WriteFile(getDeviceModel(), memoryFile.getFileNameOnly(), true, memoryFile.getContent());
                            }
                        }
                        catch
                        {
                        }
                    }
                    else if (action.getName() == "RecOff")
                    {
                        // Recording turned off sets the forced-off flag, which later renders pass
                        // to updateFields through isDeviceForcedOff.
                        _deviceModel.setIsForcedOff(true);
                        refreshStateView();
                        refreshParamsView();
                        if (action is CompositeActionParameters && result is object[])
                        {
                            CommunicationManager.retreatCompositeParametersState(com, sensor, action, state, result, this);
                        }
                    }
                    else if (action is PasswordAction)
                    {
                        treatPasswordAction((PasswordAction)action, result);
                    }
                    else if (action is CertificateAction)
                    {
                        treatCertificateAction((CertificateAction)action, result);
                    }
                    else if (sendCommands != null && commandResults != null)
                    {
                        string[] results = commandResults;
                        // Empty command results are still processed, but ModemDiag output with
                        // content is not handled here.
                        if (results.Length == 0 || !"ModemDiag".Equals(sendCommands.getName()))
                        {
                            if ("GetSensors".Equals(sendCommands.getTag()))
                            {
                                // The first command result holds the whole sensor list as text.
                                string ?sensorsList = results[0];
                                if (sensorsList != null)
                                {
                                    Dictionary<string, float> ?previousSensors = new Dictionary<string, float>();
                                    // Known sensors are first marked RSSI_NONE, so sensors no
                                    // longer visible stay listed without a signal.
                                    foreach (KeyValuePair<string, float> sensorEntry in _currentBridgeBoxSensors)
                                    {
                                        previousSensors[sensorEntry.Key] = sensorEntry.Value;
                                    }

                                    foreach (KeyValuePair<string, float> previousEntry in previousSensors)
                                    {
                                        _currentBridgeBoxSensors[previousEntry.Key] = DeviceState.RSSI_NONE;
                                    }

                                    // Splitting on both '\r' and '\n' leaves empty strings between
                                    // CR and LF. The length check below skips them.
                                    string[] sensorLines = sensorsList.Split('\r', '\n');
                                    for (int lineIndex = 0; lineIndex < sensorLines.Length; lineIndex++)
                                    {
                                        string sensorLine = sensorLines[lineIndex];
                                        if (sensorLine.Length >= 50)
                                        {
                                            string trimmedLine = sensorLine.Trim();
                                            // Only trimmed lines starting with "IJ" and longer
                                            // than 50 characters are parsed. The id is the first
                                            // 16 characters, and the RSSI is read from offset 48.
                                            if (trimmedLine.StartsWith("IJ") && trimmedLine.Length > 50)
                                            {
                                                int startIndex = 0;
                                                decimal? rssiValue = Utilities.getDecimalValue(trimmedLine, 48, trimmedLine.Length, out startIndex);
                                                string ?sensorId = trimmedLine.Substring(0, 16);
                                                // A sensor is stored only when a number was found
                                                // from offset 48 and canRetrieveSensorData accepts
                                                // the id.
                                                if (rssiValue.HasValue && canRetrieveSensorData(sensorId))
                                                {
                                                    _currentBridgeBoxSensors[sensorId] = (float)rssiValue.Value;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (_view != null)
                                {
                                    _view.setEnabled(p: true);
                                }

                                // A pending RF-power summary is shown once, after the sensor list
                                // has been refreshed, and is then cleared.
                                if (!string.IsNullOrEmpty(_sensorsUpdateRfPowerResult))
                                {
                                    _view.showInformations(_sensorsUpdateRfPowerResult, TranslationManager.Default.t("CBridgeBox_GetSensors_SensorsPowerUpdated"), false);
                                    _sensorsUpdateRfPowerResult = string.Empty;
                                }
                            }
                            else if ("TestRetrieve".Equals(sendCommands.getTag()) && results.Length != 0)
                            {
                                TreatTestRetrieveResult(results);
                            }
                            else if (sendCommands.getTag() is string[])
                            {
                                // The tag holds the search terms instead of a label. Matching
                                // lines are joined with newlines, and "No results" is shown with
                                // true as the last argument when nothing matched.
                                string found = "";
                                string[] ?searched = (string[])sendCommands.getTag();
                                foreach (string ?commandResult in results)
                                {
                                    // Each returned line that contains any searched term
                                    // (case-insensitive) is kept once, even if it matches several
                                    // terms.
                                    string[] ?resultLines = ((commandResult != null) ? commandResult.Split('\r', '\n') : new string[0]);
                                    foreach (string ?resultLine in resultLines)
                                    {
                                        for (int k = 0; k < searched.Length; k++)
                                        {
                                            if (resultLine.IndexOf(searched[k], StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                if (found.Length > 0)
                                                {
                                                    found += "\n";
                                                }

                                                found += resultLine.Trim();
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (found.Length > 0)
                                {
                                    _view.showInformations(found, "", false);
                                }
                                else
                                {
                                    _view.showInformations("No results", "", true);
                                }
                            }
                        }
                    }
                    else if (action is V3GetConfig)
                    {
                        // The device is made active, set to loading and switched to editing before
                        // the loaded files are applied.
                        ControllerServices.getInstance().setActiveDevice(getUniqueViewId());
                        setIsLoading(value: true);
                        setIsEditing(p: true);
                        // The first configuration after connecting is loaded with the first-load
                        // flag set, and that flag is cleared right after, so the change test with
                        // true runs only once per connection.
                        getDeviceModel().setLoadedParams((MemoryFile[])result, _firstConfigReceived, true, true);
                        if (_firstConfigReceived)
                        {
                            _firstConfigReceived = false;
                            TestConfigCanBeChanged(true);
                        }

                        // This second test runs only when editing has been turned off again by the
                        // calls above.
                        if (!isEditing())
                        {
                            TestConfigCanBeChanged(false);
                        }

                        // This prompt is deferred when no web service exists yet, and it is shown
                        // later when setWebService or doUIReplace flushes it.
                        PromptIfModemUnpluggedWithSendConfig();
                        // The "noupdate" tag skips the name update and the extra refresh in this
                        // block. The common refresh and the release below still run.
                        if (!"noupdate".Equals(action.getTag()))
                        {
                            // Only the first file whose name ends with "info" is used. Its content
                            // remains empty when no such file exists.
                            byte[] infoContent = new byte[0];
                            MemoryFile[] ?configFiles = (MemoryFile[])result;
                            foreach (MemoryFile ?configFile in configFiles)
                            {
                                if (configFile.getAbsoluteName().EndsWith("info") && infoContent.Length == 0)
                                {
                                    infoContent = configFile.getContent();
                                }
                            }

                            // A CCalibrate tag also skips the sensor-name update and the refresh
                            // in this block.
                            if (!(action.getTag() is CCalibrate))
                            {
                                if (infoContent != null && getDeviceModel().getLoadedParams().getTemplatedParams() != null)
                                {
                                    // A string "info.Name" in the loaded parameters becomes the
                                    // stored sensor name for this device id.
                                    object? configName = getDeviceModel().getLoadedParams().getTemplatedParams().getValue("info.Name", true);
                                    if (configName is string)
                                    {
                                        Settings.Instance.UpdateSensorNames(getDeviceId(), (string)configName);
                                    }
                                }

                                refreshStateView();
                                refreshParamsView();
                            }
                        }

                        refreshStateView();
                        // _propEnable is released and loading ends inside this handler, before the
                        // general release at the end of StateChanged.
                        _propEnable = true;
                        setIsLoading(value: false);
                        // The device is reported as loaded, so views waiting for a loaded device
                        // can show it.
                        ControllerServices.getInstance().getDevice(_deviceModel.getDeviceId(), true).setShowOnlyAfterDeviceLoaded(false);
                        CDeviceState.Instance.updateProperties();
                        if (_webService != null)
                        {
                            _webService.SendInfos(null, null);
                        }
                    }
                    else if (action is SetBridgeBoxParams)
                    {
                        setIsLoading(value: true);
                        // A partial bridge box send is recognised by its tag. The loaded
                        // parameters are rebuilt from the files that were sent, then saved and
                        // renamed in the device list.
                        _deviceModel.setLoadedParams(((SetBridgeBoxParams)action).getFiles(_deviceModel.getDeviceId()), false, false, false, CommunicationServices.TAG_SetBridgeBoxParamsPartial.Equals(action.getTag()));
                        refreshStateView();
                        // The save returns file information that goes to updateDeviceList together
                        // with the current configuration name.
                        ConfigFileInfo ?info = SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), DateTime.Now, false, false);
                        Settings.Instance.UpdateSensorNames(_deviceModel.getDeviceId(), _deviceModel.getCurrentParams().getName());
                        ViewServices.getInstance().updateDeviceList(getDeviceId(), _deviceModel.getCurrentParams().getName(), null, info);
                        setIsLoading(value: false);
                    }
                    else if (action is DoProcess)
                    {
                        IMeasurement[] ?measures = result as IMeasurement[];
                        Dictionary<string, string> ?dtTranslations = ((DoProcess)action).getDtTranslations();
                        string message = TranslationManager.Default.t("CBridgeBox_DoProcess_Text_NoMeasure");
                        // When no measure came back, the no-measure text stays as the message. An
                        // exception while building the lines keeps whatever text was built up to
                        // that point.
                        if (measures != null && measures.Length != 0 && measures[0] != null)
                        {
                            try
                            {
                                message = string.Format(TranslationManager.Default.t("CBridgeBox_DoProcess_Text_MeasuresRetrieved"), measures[0].getTime());
                                message += "\n";
                                for (int n = 0; n < measures[0].getDataTypes().Length; n++)
                                {
                                    IDataTypeProbe ?dataTypeProbe = measures[0].getDataTypes()[n];
                                    string label = dataTypeProbe.toUserString();
                                    string unit = ((dataTypeProbe == null || dataTypeProbe.getBaseUnit() == null || dataTypeProbe.getBaseUnit() == global::com.zalrenex.units.Unit.Dimensionless) ? "" : dataTypeProbe.getBaseUnit().Abbreviation);
                                    if (dtTranslations != null)
                                    {
                                        // Translation keys look like "DataType[Probe]" for labels
                                        // and "DataType[Probe].unit" for units, and they override
                                        // the defaults.
                                        string key = dataTypeProbe.getDataType().ToString() + "[" + dataTypeProbe.getProbe().ToString() + "]";
                                        if (dtTranslations.ContainsKey(key))
                                        {
                                            label = dtTranslations[key];
                                        }
                                    }

                                    if (dtTranslations != null)
                                    {
                                        string unitKey = dataTypeProbe.getDataType().ToString() + "[" + dataTypeProbe.getProbe().ToString() + "].unit";
                                        if (dtTranslations.ContainsKey(unitKey))
                                        {
                                            unit = dtTranslations[unitKey];
                                        }
                                    }

                                    // For example, a data type labelled "Temp" with value 21 and
                                    // unit "°C" appends "Temp : 21 °C". A dimensionless unit
                                    // leaves the unit empty.
                                    message = message + label + " : " + measures[0].getValueAsObject(n) + " " + unit + "\n";
                                }
                            }
                            catch
                            {
                            }
                        }

                        if (_view != null)
                        {
                            _view.showInformations(message, TranslationManager.Default.t("CBridgeBox_DoProcess_Title"), false);
                        }
                    }
                    else if (action is SetPinCodeParameters)
                    {
                        ApplyGetSetPinCode(result);
                    }
                    else if (action is LoraAction)
                    {
                        TreatLoraAction((LoraAction)action, result);
                    }
                    else if (action is GetEpmfFile)
                    {
                        // Only the first returned file is used, and it sets all the encryption
                        // parameters of the device.
                        MemoryFile[]? epmfFiles = (MemoryFile[])result;
                        if (epmfFiles != null && epmfFiles.Length != 0)
                        {
                            _deviceModel.SetAllEncryptionParametersFromMetadataFile(epmfFiles[0]);
                        }
                    }
                    else if (action is GetFileBase && "GetMeasures".Equals(action.getName()) && action != GetFile.getInfoFile)
                    {
                        try
                        {
                            MemoryFile[] ?measureFiles = result as MemoryFile[];

                            if (measureFiles == null || measureFiles.Length == 0)
                            {
                                // When the device returned nothing but files were saved
                                // incrementally this session, empty placeholders carry the names,
                                // so deletion and the no-data check still see them.
                                if (IncrementalDataRetrievalHelper.HasSavedFilesThisSession)
                                {
                                    string[] savedNames = IncrementalDataRetrievalHelper.GetSessionSavedDeviceFileNames();
                                    measureFiles = new MemoryFile[savedNames.Length];
                                    for (int savedIndex = 0; savedIndex < savedNames.Length; savedIndex++)
                                    {
                                        measureFiles[savedIndex] = new MemoryFile(savedNames[savedIndex], new byte[0]);
                                    }
                                }
                            }

                            List<byte[]> ?contents = new List<byte[]>();
                            List<string> ?fileNames = new List<string>();
                            if (measureFiles != null)
                            {
                                foreach (MemoryFile ?measureFile in measureFiles)
                                {
                                    // Only files with content count as data. Every non-null file
                                    // name is still collected for deletion; V3 devices use the
                                    // absolute path.
                                    if (measureFile != null && measureFile.getContent() != null && measureFile.getContent().Length != 0)
                                    {
                                        contents.Add(measureFile.getContent());
                                    }

                                    if (measureFile != null)
                                    {
                                        if (DeviceInformations.isV3(_deviceModel.getDeviceId()))
                                        {
                                            fileNames.Add(measureFile.getAbsoluteName());
                                        }
                                        else
                                        {
                                            fileNames.Add(measureFile.getFileNameOnly());
                                        }
                                    }
                                }
                            }

                            // The "echo" tag forces the raw display. shouldShowNoDataOnDevice
                            // receives every file together with the number of files that have
                            // content.
                            setMeasures(measureFiles, "echo".Equals(action.getTag()));
                            if (CDevice.shouldShowNoDataOnDevice(measureFiles, contents.Count))
                            {
                                _view.showInformations(TranslationManager.Default.t("CServices_NoData_Text"), TranslationManager.Default.t("CServices_NoData_Title"), false);
                            }

                            if ("DeleteMeasures".Equals(action.getTag()))
                            {
                                // The delete targets, in priority: files listed incrementally;
                                // otherwise the names just read (V3); otherwise the generic
                                // delete-measures action.
                                IActionParameters ?deleteAction = ((!IncrementalDataRetrievalHelper.HasListedDeviceFiles) ? (DeviceInformations.isV3(_deviceModel.getDeviceId()) ? new DeleteFiles(null, true, true, fileNames.ToArray()) : CommunicationServices.getInstance().LaunchDeleteMeasuresAction(false, true, false)) : new DeleteFiles(null, true, true, IncrementalDataRetrievalHelper.GetListedDeviceFilesForDelete()));
                                CommunicationServices.getInstance().LaunchAction(deleteAction, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Error on GetMeasures : " + ex + "\n" + ex.StackTrace);
                        }
                    }
                    else if (action is GetEcho && action.getTag() is string && ((string)action.getTag()).StartsWith("ShowMeasurement"))
                    {
                        EchoInfo ?echoInfo = new EchoInfo(result as byte[], 0);
                        // The integer after "/" in the tag is the reference. The first value shown
                        // is that reference minus the echo value.
                        int? intValue = StringUtilities.getIntValue(action.getTag().ToString(), action.getTag().ToString().IndexOf("/"), 10);
                        // For example, a reference of 150 with an echo value of 40 shows 110 and
                        // 40.
                        _view.showInformations(string.Format(TranslationManager.Default.t("VSensor_ShowMeasure_Text"), intValue - echoInfo.getValue(), echoInfo.getValue()), TranslationManager.Default.t("VSensor_ShowMeasure_Title"), false);
                    }
                    else if (action is Initialize)
                    {
                        try
                        {
                            // Setting _firstConfigReceived makes the next V3GetConfig load as a
                            // first configuration. The loaded parameters are replaced with an
                            // empty set and the device is marked not forced off.
                            _firstConfigReceived = true;
                            _deviceModel.setLoadedParams(new MemoryFile[0], true, true, true);
                            _deviceModel.setIsForcedOff(false);
                            // Both branches clear the configuration with the same argument.
                            if (action != Initialize.instanceFileSystem)
                            {
                                _deviceModel.getCurrentParams().clearConfiguration(true);
                            }
                            else
                            {
                                _deviceModel.getCurrentParams().clearConfiguration(true);
                            }

                            refreshParamsView();
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Error on Initialized : " + ex + "\n" + ex.StackTrace);
                        }
                    }
                    else if (action is CompositeActionParameters && result is object[])
                    {
                        // This composite fallback is reached only when no more specific branch
                        // above matched.
                        CommunicationManager.retreatCompositeParametersState(com, sensor, action, state, result, this);
                    }

                    // Runs for every finished event for this device that did not return earlier,
                    // including the composite branches. It acts only on tags starting with
                    // "connect".
                    treatConnectSequence(com, sensor, action, state, result);
                }
            }

            // This runs for any ended SetRFPower, whether or not the event concerns this device,
            // because RF updates target other sensors.
            if (CommunicationManager.IsActionEnded(state) && action is SetRFPower)
            {
                string deviceLabel = TranslationManager.Default.t("Base_Sensor");
                string ?deviceName;
                // A null sensor, or a sensor named like this device, means the box itself, which
                // is labelled with the GSM-box text.
                if (sensor == null || sensor.SensorName == getDeviceId())
                {
                    deviceLabel = TranslationManager.Default.t("Base_GSMBox");
                    deviceName = deviceLabel;
                }
                else
                {
                    deviceName = sensor.SensorName;
                }

                if (state == ActionState.Finished && result is int[])
                {
                    int[] powers = (int[])result;
                    // The powers array holds [old, new] levels. A lower level number is reported
                    // as reduced, and in that case the box itself is later set to level 2.
                    if (powers[0] < powers[1])
                    {
                        // For example, [3,5] is reported as reduced and sets _updatedRfPower to 2.
                        // [5,3] is reported as raised. [0,0] gives already-max, [9,9] gives
                        // already-min, and [4,4] gives no change.
                        _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_Reduced"), deviceLabel, deviceName, BaseRFState.getPowerAsDbm(powers[0]), BaseRFState.getPowerAsDbm(powers[1]));
                        _updatedRfPower = 2;
                    }
                    else if (powers[0] > powers[1])
                    {
                        _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_Raised"), deviceLabel, deviceName, BaseRFState.getPowerAsDbm(powers[0]), BaseRFState.getPowerAsDbm(powers[1]));
                    }
                    else if (powers[0] == 0)
                    {
                        _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_AlreadyMax"), deviceLabel, deviceName);
                    }
                    else if (powers[0] == 9)
                    {
                        _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_AlreadyMin"), deviceLabel, deviceName);
                    }
                    else
                    {
                        _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_NoChange"), deviceLabel, deviceName);
                    }

                    if (isForMe)
                    {
                        // Only the box's own new level is written to its parameters. Other
                        // sensors' levels are only reported in the summary.
                        _deviceModel.getCurrentParams().setRfPower(powers[1]);
                    }
                }
                else
                {
                    // Any other outcome, such as an error or a non-array result, adds an error
                    // line for that device.
                    _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_Error"), deviceLabel, deviceName);
                }

                // The last result decides the follow-up: a box-level power change when a reduction
                // occurred, otherwise a fresh sensor scan.
                _sensorsToUpdateRfPower--;
                if (_sensorsToUpdateRfPower > 0)
                {
                    // The early return while results are still pending also skips the view release
                    // and the continuation lookup below.
                    return;
                }

                if (_updatedRfPower != 0 && _sensorsToUpdateRfPower == 0)
                {
                    CommunicationManager.Instance.addStateChangeListener(this);
                    // For example, with two sensors and one reduction the counter goes from 2 to 1
                    // (return), then from 1 to 0, and this box-level action is launched. When that
                    // action ends, the counter drops to -1 with _updatedRfPower at 0, so a sensor
                    // scan follows.
                    CommunicationServices.getInstance().LaunchAction(new SetRFPower(_updatedRfPower, true));
                    _updatedRfPower = 0;
                }
                else
                {
                    LaunchGetSensors();
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the dispatch are logged here, and the release below still runs.
            Trace.TraceError("Error on CBridgeBox StateChanged : " + ex);
        }

        // & evaluates both sides. Only ended actions for this device re-enable the view and
        // release the waiting loop in pairAction.
        if (CommunicationManager.IsActionEnded(state) & isForMe && _view != null)
        {
            _view.setEnabled(p: true);
            _propEnable = true;
            if (state.Equals(ActionState.Aborted))
            {
                // An aborted action also clears the page's loading state, which success paths
                // clear themselves.
                getWebService()?.SetIsLoading(value: false);
            }
        }

        // Continuations registered by action instance, such as the password resend, run after the
        // normal handling.
        if (_postActionsDelegates.Count > 0 && _postActionsDelegates.TryGetValue(action, out var postAction))
        {
            // The lookup is by action instance. Only a continuation registered for this exact
            // action object runs.
            postAction?.Invoke(state);
        }
    }

    private void treatPasswordAction(PasswordAction action, object result)
    {
        PasswordAction.PasswordOperation operation = action.Operation;
        // On failure nothing is changed and no modal is shown from here.
        bool success = result.Equals(PasswordAction.PasswordActionResult.SUCCESS);
        // It is declared before the local function so the function can capture it. It is assigned
        // further down, before the delegate is registered.
        IActionParameters resendAction = null;

        // After the encrypted files are resent, the modal reports success only if both the
        // password operation and the resend succeeded. The delegate removes itself.
        void OnPostActionResult(ActionState state)
        {
            if (CommunicationManager.IsActionEnded(state))
            {
                _postActionsDelegates.TryRemove(resendAction, out var _);
                bool value = success;
                if (CommunicationManager.IsActionError(state))
                {
                    value = false;
                }

                showResultModalPassword(operation, value);
                refreshStateView();
                refreshParamsView();
            }
        }

        if (!success)
        {
            return;
        }

        ((_deviceModel?.getDeviceState()?.getWijiState()) as global::com.zalrenex.wijilib.BridgeBoxState).IsPasswordProtected = (operation != PasswordAction.PasswordOperation.Deactivate);

        // A new password is stored for this device id. A null password removes the stored one.
        if (action.Password != null)
        {
            DevicePasswordManager.SetPassword(getDeviceId(), action.Password, false);
        }
        else
        {
            DevicePasswordManager.RemovePassword(getDeviceId());
        }

        // Changing the password invalidates the encryption parameters, so changed files are resent
        // with the new key before the result is reported.
        resendAction = GetActionSendChangedEncryptedFiles();
        if (resendAction != null)
        {
            _postActionsDelegates.TryAdd(resendAction, OnPostActionResult);
            CommunicationServices.getInstance().LaunchAction(resendAction, true);
            return;
        }

        // With nothing to resend, loading is cleared and the views are refreshed directly. No
        // result modal is shown on this path.
        getWebService()?.SetIsLoading(value: false);
        refreshStateView();
        refreshParamsView();
    }

    private void showResultModalPassword(PasswordAction.PasswordOperation op, bool success)
    {
        // The enum name goes into the key. For example, a successful Change looks up
        // "_.device.password.Change.success.message".
        string message = TranslationManager.Default.t($"_.device.password.{op}.{(success ? "success" : "error")}.message");
        string title = TranslationManager.Default.t($"_.device.password.{op}.{(success ? "success" : "error")}.title");
        getWebService().SendShowModal(message, title, success ? "OK" : "ERROR");
    }

    private void TreatLoraAction(LoraAction action, object result)
    {
        // The Lora test, join and settings end with a modal telling the result; a success
        // re-reads the device state (joined network, ADR, SF), so the views are refreshed.
        if (!(result is LoraAction.LoraResult))
        {
            return;
        }

        LoraAction.LoraResult loraResult = (LoraAction.LoraResult)result;
        bool success = loraResult == LoraAction.LoraResult.OK;
        // The operation name is lowercased, so Join gives keys such as
        // "_.device.lora.join.success.message".
        string op = action.Operation.ToString().ToLower();
        string message = TranslationManager.Default.t($"_.device.lora.{op}.{(success ? "success" : "error")}.message");
        if (!success)
        {
            // On failure, the text for the specific result, looked up under
            // "_.device.lora.result.<result name>", is appended to the generic error message.
            message += " " + TranslationManager.Default.t($"_.device.lora.result.{loraResult}");
        }

        getWebService().SendShowModal(message, TranslationManager.Default.t($"_.device.lora.{op}.title"), success ? "OK" : "ERROR");
        if (success)
        {
            refreshStateView();
            refreshParamsView();
        }
    }

    private void treatCertificateAction(CertificateAction action, object result)
    {
        // Operation keys follow the "cert-<op>" control types that launch them.
        CertificateAction.CertificateOperation operation = action.Operation;
        string op;
        switch (operation)
        {
            case CertificateAction.CertificateOperation.CleanRtList: op = "cleanrt"; break;
            case CertificateAction.CertificateOperation.CleanItList: op = "cleanit"; break;
            case CertificateAction.CertificateOperation.CleanCtList: op = "cleanct"; break;
            case CertificateAction.CertificateOperation.LoadRtList: op = "loadrt"; break;
            case CertificateAction.CertificateOperation.LoadItList: op = "loadit"; break;
            case CertificateAction.CertificateOperation.LoadCtList: op = "loadct"; break;
            case CertificateAction.CertificateOperation.GetCertificateInfo: op = "info"; break;
            case CertificateAction.CertificateOperation.VerifyAll: op = "verifall"; break;
            case CertificateAction.CertificateOperation.VerifyRtList: op = "verifrt"; break;
            case CertificateAction.CertificateOperation.VerifyItList: op = "verifit"; break;
            case CertificateAction.CertificateOperation.VerifyCtList: op = "verifct"; break;
            case CertificateAction.CertificateOperation.CreateKey: op = "createkey"; break;
            case CertificateAction.CertificateOperation.CheckKey: op = "checkkey"; break;
            case CertificateAction.CertificateOperation.ExportCsr: op = "exportcsr"; break;
            // Any other operation uses its lowercased enum name. For example, CleanAll gives
            // "cleanall".
            default: op = operation.ToString().ToLower(); break;
        }

        string title = TranslationManager.Default.t($"_.device.cert.{op}.title");
        string reply = result as string;
        // A certificate still in use by the device is refused: the device says so in its reply.
        if (reply != null && (reply.ToLowerInvariant().Contains("certificate in used") || reply.ToLowerInvariant().Contains("en cours d'utilisation"))
            && operation != CertificateAction.CertificateOperation.VerifyAll)
        {
            showCertificateInUseModal(operation);
            return;
        }

        if (reply == null)
        {
            // Clean, load, key creation: OK or ERROR only.
            bool success = result is CertificateAction.CertificateActionResult && (CertificateAction.CertificateActionResult)result == CertificateAction.CertificateActionResult.OK;
            getWebService().SendShowModal(TranslationManager.Default.t($"_.device.cert.{op}.{(success ? "success" : "error")}.message"), title, success ? "OK" : "ERROR");
            return;
        }

        string message;
        switch (operation)
        {
            case CertificateAction.CertificateOperation.GetCertificateInfo:
                message = formatCertificateInfo(reply);
                break;
            case CertificateAction.CertificateOperation.VerifyAll:
                message = formatVerifyAllResult(reply);
                break;
            case CertificateAction.CertificateOperation.VerifyRtList:
            case CertificateAction.CertificateOperation.VerifyItList:
            case CertificateAction.CertificateOperation.VerifyCtList:
                // Removing "verif" leaves the list code, so "verifrt" passes "rt" with the whole
                // reply as status.
                message = getCertificateStatusText(op.Substring("verif".Length), reply);
                break;
            case CertificateAction.CertificateOperation.ExportCsr:
                {
                    // The CSR read from the device is saved where the user chooses.
                    string path = null;
                    Form mainForm = ViewServices.getMainForm();
                    if (mainForm != null && mainForm.InvokeRequired)
                    {
                        // The save dialog must run on the UI thread, and the lambda writes the
                        // chosen path into the captured variable.
                        mainForm.Invoke(new MethodInvoker(() => { path = askCsrSavePath(getDeviceId() + ".csr"); }));
                    }
                    else
                    {
                        path = askCsrSavePath(getDeviceId() + ".csr");
                    }

                    if (path == null)
                    {
                        // A cancelled save dialog ends the handling with no modal.
                        return;
                    }

                    // The reply is written as ASCII, and the path is HTML-encoded before it is
                    // placed in the message.
                    File.WriteAllText(path, reply, Encoding.ASCII);
                    message = TranslationManager.Default.tf("_.device.cert.exportcsr.success.message", System.Net.WebUtility.HtmlEncode(path));
                    break;
                }
            default:
                // Any other string reply, such as the one from CheckKey, is HTML-encoded into the
                // success message of its operation.
                message = TranslationManager.Default.tf($"_.device.cert.{op}.success.message", System.Net.WebUtility.HtmlEncode(reply));
                break;
        }

        getWebService().SendShowModal(message, title, "OK");
    }

    private string formatCertificateInfo(string filesContent)
    {
        // For example, the lines "Root certificate space memory", "Subject: CN=A", "Serial: 01",
        // "Intermediate certificate space memory", "Certificate space is empty" give: root title,
        // root entry with subject and serial, intermediate title, empty notice.
        if (string.IsNullOrEmpty(filesContent))
            return "";

        string[] lines = filesContent.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("<div class='text-body'>");

        string judgePrefix = TranslationManager.Default.t("_.device.cert.info.success.message");
        // The section title is the translated text before "{0}", with any "<br><br>" removed. It
        // is shown only when "{0}" is not at index 0.
        int idx = judgePrefix.IndexOf("{0}");
        // For example, a translated text "Certificates:<br><br>{0}" gives the title
        // "Certificates:".
        if (idx > 0)
        {
            string sectionTitle = judgePrefix.Substring(0, idx).Replace("<br><br>", "").Trim();
            if (!string.IsNullOrEmpty(sectionTitle))
            {
                sb.Append("<div class='q-mb-md text-weight-bold'>");
                sb.Append(sectionTitle);
                sb.Append("</div>");
            }
        }

        string currentType = "";
        bool hasContent = false;
        string subject = "", issuer = "", serial = "", expiry = "";

        string line;
        int i = 0;
        for (; i < lines.Length; i++)
        {
            line = lines[i].Trim();
            {
                // The banner line that contains "certificate information retrieved" is skipped, as
                // are blank lines.
                if (!string.IsNullOrEmpty(line) &&
                    !line.ToLower().Contains("certificate information retrieved"))
                {
                    // Each section header flushes the entry collected so far and starts a new
                    // type. Field lines are read only after a header has been seen.
                    if (line.ToLower().Contains("root certificate space memory"))
                    {
                        if (hasContent)
                        {
                            // The root header flushes the pending entry under the "root" type,
                            // whereas the other headers use the current type.
                            sb.Append(formatCertificateEntry("root", subject, issuer, serial, expiry));
                            subject = issuer = serial = expiry = "";
                        }
                        currentType = "root";
                        hasContent = true;
                        sb.Append("<div class='q-mt-md text-weight-bold'>");
                        sb.Append(TranslationManager.Default.t("_.device.cert.info.section.root"));
                        sb.Append("</div>");
                    }
                    else if (line.ToLower().Contains("intermediate certificate space memory"))
                    {
                        if (hasContent)
                        {
                            sb.Append(formatCertificateEntry(currentType, subject, issuer, serial, expiry));
                            subject = issuer = serial = expiry = "";
                        }
                        currentType = "intermediate";
                        hasContent = true;
                        sb.Append("<div class='q-mt-md text-weight-bold'>");
                        sb.Append(TranslationManager.Default.t("_.device.cert.info.section.intermediate"));
                        sb.Append("</div>");
                    }
                    else if (line.ToLower().Contains("client certificate space memory"))
                    {
                        if (hasContent)
                        {
                            sb.Append(formatCertificateEntry(currentType, subject, issuer, serial, expiry));
                            subject = issuer = serial = expiry = "";
                        }
                        currentType = "client";
                        hasContent = true;
                        sb.Append("<div class='q-mt-md text-weight-bold'>");
                        sb.Append(TranslationManager.Default.t("_.device.cert.info.section.client"));
                        sb.Append("</div>");
                    }
                    else if (line.ToLower().Contains("certificate space is empty"))
                    {
                        // An empty-space notice closes the section, so field lines are ignored
                        // until the next header.
                        if (hasContent)
                        {
                            sb.Append("<div class='q-ml-md text-grey-7 text-italic'>");
                            sb.Append(TranslationManager.Default.t("_.device.cert.info.empty"));
                            sb.Append("</div>");
                            hasContent = false;
                        }
                    }
                    else if (hasContent)
                    {
                        // Field prefixes are matched case-insensitively. A repeated field
                        // overwrites the earlier value of the same entry.
                        if (line.StartsWith("Subject:", System.StringComparison.OrdinalIgnoreCase))
                            subject = line.Substring("Subject:".Length).Trim();
                        else if (line.StartsWith("Issuer:", System.StringComparison.OrdinalIgnoreCase))
                            issuer = line.Substring("Issuer:".Length).Trim();
                        else if (line.StartsWith("Serial:", System.StringComparison.OrdinalIgnoreCase))
                            serial = line.Substring("Serial:".Length).Trim();
                        else if (line.StartsWith("Expiry:", System.StringComparison.OrdinalIgnoreCase))
                            expiry = line.Substring("Expiry:".Length).Trim();
                    }
                }
            }
        }

        // The last entry is written only if at least one field was captured after its header.
        if (hasContent && (!string.IsNullOrEmpty(subject) || !string.IsNullOrEmpty(issuer) ||
            !string.IsNullOrEmpty(serial) || !string.IsNullOrEmpty(expiry)))
        {
            sb.Append(formatCertificateEntry(currentType, subject, issuer, serial, expiry));
        }

        sb.Append("</div>");
        return sb.ToString();
    }

    private string formatCertificateEntry(string certType, string subject, string issuer, string serial, string expiry)
    {
        // Every non-empty field becomes one labelled row. An entry with all fields empty yields
        // only an empty wrapper div.
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        result.Append("<div class='q-ml-md q-mt-sm'>");

        if (!string.IsNullOrEmpty(subject))
        {
            result.Append("<div class='q-mb-xs'>");
            result.Append("<span class='text-weight-bold'>").Append(TranslationManager.Default.t("_.device.cert.info.field.subject")).Append(":</span> ");
            // Device-supplied text is HTML-encoded, because the result is inserted as HTML in the
            // web page.
            result.Append(System.Net.WebUtility.HtmlEncode(subject));
            result.Append("</div>");
        }
        if (!string.IsNullOrEmpty(issuer))
        {
            result.Append("<div class='q-mb-xs'>");
            result.Append("<span class='text-weight-bold'>").Append(TranslationManager.Default.t("_.device.cert.info.field.issuer")).Append(":</span> ");
            result.Append(System.Net.WebUtility.HtmlEncode(issuer));
            result.Append("</div>");
        }
        if (!string.IsNullOrEmpty(serial))
        {
            result.Append("<div class='q-mb-xs'>");
            result.Append("<span class='text-weight-bold'>").Append(TranslationManager.Default.t("_.device.cert.info.field.serial")).Append(":</span> ");
            result.Append(System.Net.WebUtility.HtmlEncode(serial));
            result.Append("</div>");
        }
        if (!string.IsNullOrEmpty(expiry))
        {
            result.Append("<div class='q-mb-xs'>");
            result.Append("<span class='text-weight-bold'>").Append(TranslationManager.Default.t("_.device.cert.info.field.expiry")).Append(":</span> ");
            result.Append(System.Net.WebUtility.HtmlEncode(expiry));
            result.Append("</div>");
        }

        result.Append("</div>");
        return result.ToString();
    }

    private string formatVerifyAllResult(string result)
    {
        // For example, "#0,-1,2" followed by "No valid key found" gives three status lines, then a
        // block with the translated key-not-found warning.
        if (string.IsNullOrEmpty(result))
            return "";

        string resultLower = result.ToLowerInvariant();

        // An "in use" reply in English or French replaces the whole result with a single notice.
        if (resultLower.Contains("certificate in used") || resultLower.Contains("en cours d'utilisation"))
        {
            System.Text.StringBuilder inUseBuilder = new System.Text.StringBuilder();
            inUseBuilder.Append("<div class='text-body'>");
            inUseBuilder.Append(TranslationManager.Default.t("_.device.cert.verifall.inUse"));
            inUseBuilder.Append("</div>");
            return inUseBuilder.ToString();
        }

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("<div class='text-body'>");

        string[] lines = result.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        // The first line holds the root, intermediate and client results separated by commas
        if (lines.Length > 0)
        {
            // The first line, with "#" removed, is read as "root,intermediate,client". For example
            // "0,-1,2" gives three status lines, the middle one being "no certificate".
            string[] parts = lines[0].Replace("#", "").Trim().Split(',');
            if (parts.Length >= 3)
            {
                string rtResult = parts[0].Trim();
                string itResult = parts[1].Trim();
                string ctResult = parts[2].Trim();

                sb.Append("<div class='q-mb-sm'>");
                sb.Append(getCertificateStatusText("rt", rtResult));
                sb.Append("</div>");
                sb.Append("<div class='q-mb-sm'>");
                sb.Append(getCertificateStatusText("it", itResult));
                sb.Append("</div>");
                sb.Append("<div class='q-mb-sm'>");
                sb.Append(getCertificateStatusText("ct", ctResult));
                sb.Append("</div>");
            }
            else
            {
                foreach (string line in lines)
                {
                    string cleanLine = line.Replace("#", "").Trim();
                    if (!string.IsNullOrEmpty(cleanLine))
                    {
                        if (cleanLine.ToLower().Contains("no valid key found") || cleanLine.ToLower().Contains("aucune clé valide trouvée"))
                        {
                            sb.Append("<div class='q-mt-md text-warning text-weight-bold'>");
                            sb.Append(TranslationManager.Default.t("_.device.cert.verifall.key.notFound"));
                            sb.Append("</div>");
                        }
                        else
                        {
                            sb.Append("<div class='q-mb-sm'>");
                            sb.Append(System.Net.WebUtility.HtmlEncode(cleanLine));
                            sb.Append("</div>");
                        }
                    }
                }
            }
        }

        if (lines.Length > 1)
        {
            // The lines after the first are rendered in a separate block below the statuses, with
            // "#" removed, and each is HTML-encoded unless it is the key warning.
            sb.Append("<div class='q-mt-md'>");
            for (int i = 1; i < lines.Length; i++)
            {
                string cleanLine = lines[i].Replace("#", "").Trim();
                if (!string.IsNullOrEmpty(cleanLine))
                {
                    if (cleanLine.ToLower().Contains("no valid key found") || cleanLine.ToLower().Contains("aucune clé valide trouvée"))
                    {
                        sb.Append("<div class='text-warning text-weight-bold'>");
                        sb.Append(TranslationManager.Default.t("_.device.cert.verifall.key.notFound"));
                        sb.Append("</div>");
                    }
                    else
                    {
                        sb.Append("<div class='q-mb-xs'>");
                        sb.Append(System.Net.WebUtility.HtmlEncode(cleanLine));
                        sb.Append("</div>");
                    }
                }
            }
            sb.Append("</div>");
        }

        sb.Append("</div>");
        return sb.ToString();
    }

    private string getCertificateStatusText(string certType, string status)
    {
        // For example, "rt" with status "0" gives the formatted
        // "_.device.cert.verifrt.success.message" with "0" inserted.
        string baseKey = "_.device.cert.verif" + certType + ".success.";

        // "-1" means no certificate in that slot. Any other value is HTML-encoded into the
        // message.
        if (status == "-1")
            return TranslationManager.Default.t(baseKey + "noCert");

        if (status.ToLower().Contains("certificate in used") ||
            status.ToLower().Contains("en cours d'utilisation"))
            return TranslationManager.Default.t(baseKey + "inUse");

        return TranslationManager.Default.tf(baseKey + "message", System.Net.WebUtility.HtmlEncode(status));
    }

    private void showCertificateInUseModal(CertificateAction.CertificateOperation operation)
    {
        string message, title;

        // The message key depends on the certificate list (rt, it or ct), and the title on the
        // operation. Load operations use their error title.
        switch (operation)
        {
            case CertificateAction.CertificateOperation.VerifyRtList:
            case CertificateAction.CertificateOperation.CleanRtList:
            case CertificateAction.CertificateOperation.LoadRtList:
                message = "_.device.cert.verifrt.success.inUse";
                title = operation == CertificateAction.CertificateOperation.LoadRtList ? "_.device.cert.loadrt.error.title" :
                       operation == CertificateAction.CertificateOperation.CleanRtList ? "_.device.cert.cleanrt.title" :
                       "_.device.cert.verifrt.title";
                break;
            case CertificateAction.CertificateOperation.VerifyItList:
            case CertificateAction.CertificateOperation.CleanItList:
            case CertificateAction.CertificateOperation.LoadItList:
                message = "_.device.cert.verifit.success.inUse";
                title = operation == CertificateAction.CertificateOperation.LoadItList ? "_.device.cert.loadit.error.title" :
                       operation == CertificateAction.CertificateOperation.CleanItList ? "_.device.cert.cleanit.title" :
                       "_.device.cert.verifit.title";
                break;
            case CertificateAction.CertificateOperation.VerifyCtList:
            case CertificateAction.CertificateOperation.CleanCtList:
            case CertificateAction.CertificateOperation.LoadCtList:
                message = "_.device.cert.verifct.success.inUse";
                title = operation == CertificateAction.CertificateOperation.LoadCtList ? "_.device.cert.loadct.error.title" :
                       operation == CertificateAction.CertificateOperation.CleanCtList ? "_.device.cert.cleanct.title" :
                       "_.device.cert.verifct.title";
                break;
            case CertificateAction.CertificateOperation.CleanAll:
                message = "_.device.cert.verifall.inUse";
                title = "_.device.cert.cleanall.title";
                break;
            case CertificateAction.CertificateOperation.CheckKey:
                message = "_.device.cert.verifall.inUse";
                title = "_.device.cert.checkkey.title";
                break;
            case CertificateAction.CertificateOperation.ExportCsr:
                message = "_.device.cert.verifall.inUse";
                title = "_.device.cert.exportcsr.title";
                break;
            case CertificateAction.CertificateOperation.VerifyAll:
                message = "_.device.cert.verifall.inUse";
                title = "_.device.cert.verifall.title";
                break;
            case CertificateAction.CertificateOperation.GetCertificateInfo:
                message = "_.device.cert.info.inUse";
                title = "_.device.cert.info.title";
                break;
            default:
                message = "_.device.cert.verifall.inUse";
                title = "_.device.cert.verifall.title";
                break;
        }

        // The in-use notice is shown as a warning modal.
        getWebService().SendShowModal(TranslationManager.Default.t(message), TranslationManager.Default.t(title), "WARNING");
    }

    private string askCsrSavePath(string fileName)
    {
        // Returns the chosen path, or null when cancelled. The chosen folder is stored in the
        // settings and becomes the starting folder of the next export.
        using (SaveFileDialog dialog = new SaveFileDialog())
        {
            dialog.Filter = "CSR Files (*.csr)|*.csr|All Files (*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.Title = TranslationManager.Default.t("_.device.cert.exportcsr.save_dialog.title");

            string initialPath = Settings.Instance.LastCSRSavePath;
            if (string.IsNullOrEmpty(initialPath))
            {
                // The default folder is the Downloads folder in the user profile, used when no
                // earlier CSR path was stored.
                initialPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + "\\Downloads";
            }
            dialog.InitialDirectory = initialPath;
            dialog.FileName = fileName;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                string saveDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
                Settings.Instance.LastCSRSavePath = saveDirectory;
                return dialog.FileName;
            }
        }

        return null;
    }

    private static void TreatTestRetrieveResult(string[] results)
    {
        // Messages are paired with a level number: -1 goes with the success texts, 1 with partial
        // results and 2 with failures. The list is turned into HTML by
        // VMessageBox.GetHtmlFromList.
        List<KeyValuePair<int, string>> messages = new List<KeyValuePair<int, string>>();
        for (int i = 0; i < results.Length; i++)
        {
            // Results of 50 characters or fewer are treated as replies without a log and skipped.
            if (results[i].Length <= 50)
            {
                continue;
            }

            string log = results[i];
            // Any of the three connection markers counts, including "Connecting PPP interface"
            // followed on the same line by "OK".
            bool connected = log.IndexOf("PPP connected after") >= 0 || log.IndexOf("PPP connected in") >= 0 || System.Text.RegularExpressions.Regex.IsMatch(log, "Connecting PPP interface.+OK");
            if (connected)
            {
                messages.Add(new KeyValuePair<int, string>(-1, TranslationManager.Default.t("CBridgeBox_TestRetrieve_ConnectedToInternet")));
            }

            bool noModem = log.IndexOf("No modem connection available") >= 0;
            if (noModem)
            {
                messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPPNoModemConnectionAvailable")));
            }

            bool noNetworkParameters = log.IndexOf("Unable to load network parameters") >= 0;
            if (noNetworkParameters)
            {
                messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPPNoNetIniFile")));
            }

            bool pppFailed = log.IndexOf("PPP connection attempt(s) failed") >= 0;
            if (pppFailed)
            {
                messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPPUnableToConnectToInternet")));
            }

            // SMS counts are reported only when there was neither a PPP connection nor a PPP
            // error.
            bool pppError = noModem || noNetworkParameters || pppFailed;
            // The GSM warning is added whatever the PPP outcome.
            if (!(log.IndexOf("No gsm network available to send sms") < 0))
            {
                messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_SMS_NoGSMNetworkAvailable")));
            }

            if (!connected && !pppError)
            {
                int smsTotal = 0;
                int smsSent = 0;
                // "n sms sent out of m" lines are summed. For example, 1 of 2 plus 0 of 1 gives 1
                // sent out of 3, which is reported as "some sent".
                foreach (System.Text.RegularExpressions.Match item in System.Text.RegularExpressions.Regex.Matches(log, "([0-9]*) sms sent out of ([0-9]*)"))
                {
                    if (item.Groups.Count > 2)
                    {
                        smsSent += int.Parse(item.Groups[1].Value);
                        smsTotal += int.Parse(item.Groups[2].Value);
                    }
                }

                if (smsTotal > 0 && smsSent == 0)
                {
                    messages.Add(new KeyValuePair<int, string>(2, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_SMS_NoSmsSent"), smsTotal)));
                }
                else if (smsTotal > 0 && smsTotal != smsSent)
                {
                    messages.Add(new KeyValuePair<int, string>(1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_SMS_SomeSmsSent"), smsSent, smsTotal)));
                }
                else if (smsTotal > 0)
                {
                    messages.Add(new KeyValuePair<int, string>(-1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_SMS_AllSmsSent"), smsSent)));
                }
            }

            if (connected)
            {
                // A failed remote directory creation is reported only when a connection was seen.
                bool mkdirFailed = log.IndexOf("FTP MKDIR failed") >= 0;
                if (mkdirFailed)
                {
                    messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPP_ErrorCreatingRemoteDirectory")));
                }
            }

            if (!(log.IndexOf("file(s) retrieved from remote device") < 0))
            {
                messages.Add(new KeyValuePair<int, string>(-1, TranslationManager.Default.t("CBridgeBox_TestRetrieve_RF_FilesRetrievedOnDevices")));
            }

            Dictionary<string, List<string>> devices = new Dictionary<string, List<string>>();
            // Device ids are the 16 characters after each phrase. Every device that started an RF
            // dialog is listed, with each error kind recorded at most once.
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(log, "Starting RF dialog with device (.{16})"))
            {
                if (match.Groups.Count > 1 && !devices.ContainsKey(match.Groups[1].Value))
                {
                    devices[match.Groups[1].Value] = new List<string>();
                }
            }

            if (devices.Count > 0)
            {
                foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(log, "Unknown version \\(.*\\) for device (.{16})"))
                {
                    if (match.Groups.Count > 1 && devices.ContainsKey(match.Groups[1].Value) && !devices[match.Groups[1].Value].Contains("Unknow version"))
                    {
                        // Error labels are added as written here, so a device with "Unable to
                        // connect to device X" gets "can't connect" in the error message.
                        devices[match.Groups[1].Value].Add("Unknow version");
                    }
                }

                foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(log, "File transfer from device (.{16}) failed"))
                {
                    if (match.Groups.Count > 1 && devices.ContainsKey(match.Groups[1].Value) && !devices[match.Groups[1].Value].Contains("File transfer failed"))
                    {
                        devices[match.Groups[1].Value].Add("File transfer failed");
                    }
                }

                foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(log, "Unable to get version of device (.{16})"))
                {
                    if (match.Groups.Count > 1 && devices.ContainsKey(match.Groups[1].Value) && !devices[match.Groups[1].Value].Contains("no version"))
                    {
                        devices[match.Groups[1].Value].Add("no version");
                    }
                }

                foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(log, "Unable to connect to device (.{16})"))
                {
                    if (match.Groups.Count > 1 && devices.ContainsKey(match.Groups[1].Value) && !devices[match.Groups[1].Value].Contains("can't connect"))
                    {
                        devices[match.Groups[1].Value].Add("can't connect");
                    }
                }

                foreach (KeyValuePair<string, List<string>> deviceErrors in devices)
                {
                    if (deviceErrors.Value.Count == 0)
                    {
                        messages.Add(new KeyValuePair<int, string>(-1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_RF_ConnectionDoneWithDevice"), deviceErrors.Key)));
                    }
                    else
                    {
                        messages.Add(new KeyValuePair<int, string>(1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_RF_ConnectionErrorToDevice"), deviceErrors.Key, string.Join(", ", deviceErrors.Value.ToArray()))));
                    }
                }
            }

            if (connected)
            {
                // For example, two successful PUTs with one failed APPEND give "some sent" with 2
                // and 1. Failures with no success give "none sent", and successes alone give "all
                // sent".
                int ftpFailed = System.Text.RegularExpressions.Regex.Matches(log, "Failed to start FTP client").Count;
                ftpFailed += System.Text.RegularExpressions.Regex.Matches(log, "FTP (PUT|APPEND) failed").Count;
                int ftpSent = System.Text.RegularExpressions.Regex.Matches(log, "FTP (PUT|APPEND) successful").Count;
                if (ftpFailed > 0 && ftpSent == 0)
                {
                    messages.Add(new KeyValuePair<int, string>(2, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_NoFilesSent"), ftpFailed)));
                }
                else if (ftpFailed > 0)
                {
                    messages.Add(new KeyValuePair<int, string>(1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_SomeFilesSent"), ftpSent, ftpFailed)));
                }
                else if (ftpSent > 0)
                {
                    messages.Add(new KeyValuePair<int, string>(-1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_AllFilesSent"), ftpSent)));
                }

                int coapFailed = System.Text.RegularExpressions.Regex.Matches(log, "CoAP fail to connect").Count;
                coapFailed += System.Text.RegularExpressions.Regex.Matches(log, "CoAP (POST|PUT|APPEND) (failed|timeout)").Count;
                int coapSent = System.Text.RegularExpressions.Regex.Matches(log, "CoAP (POST|PUT|APPEND) successful").Count;
                if (coapFailed > 0 && coapSent == 0)
                {
                    // The FTP message templates are reused for CoAP, HTTP and MQTT by replacing
                    // the word "FTP".
                    messages.Add(new KeyValuePair<int, string>(2, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_NoFilesSent").Replace("FTP", "CoAP"), coapFailed)));
                }
                else if (coapFailed > 0)
                {
                    messages.Add(new KeyValuePair<int, string>(1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_SomeFilesSent").Replace("FTP", "CoAP"), coapSent, coapFailed)));
                }
                else if (coapSent > 0)
                {
                    messages.Add(new KeyValuePair<int, string>(-1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_AllFilesSent").Replace("FTP", "CoAP"), coapSent)));
                }

                int httpFailed = System.Text.RegularExpressions.Regex.Matches(log, "HTTP ERR").Count;
                // HTTP errors for a failed Get of cmd.sh are subtracted from the HTTP error count.
                int httpGetFailed = System.Text.RegularExpressions.Regex.Matches(log, "HTTP ERR.*?(Get failed).*?cmd\\.sh", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count;
                // For example, three "HTTP ERR" lines, one of them a failed Get of cmd.sh, count
                // as two failures.
                httpFailed -= httpGetFailed;
                int httpSent = System.Text.RegularExpressions.Regex.Matches(log.ToLower(), "http inf: post successful").Count;
                if (httpFailed > 0 && httpSent == 0)
                {
                    messages.Add(new KeyValuePair<int, string>(2, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_NoFilesSent").Replace("FTP", "HTTP"), httpFailed)));
                }
                else if (httpFailed > 0)
                {
                    messages.Add(new KeyValuePair<int, string>(1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_SomeFilesSent").Replace("FTP", "HTTP"), httpSent, httpFailed)));
                }
                else if (httpSent > 0)
                {
                    messages.Add(new KeyValuePair<int, string>(-1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_AllFilesSent").Replace("FTP", "HTTP"), httpSent)));
                }

                // The MQTT counts are taken on the lowercased log. Every "payload-file" occurrence
                // counts as one file sent.
                int mqttFailed = System.Text.RegularExpressions.Regex.Matches(log.ToLower(), "publish failed").Count + System.Text.RegularExpressions.Regex.Matches(log.ToLower(), "mqtt connect error").Count;
                int mqttSent = System.Text.RegularExpressions.Regex.Matches(log.ToLower(), "payload-file").Count;
                if (mqttFailed > 0 && mqttSent == 0)
                {
                    messages.Add(new KeyValuePair<int, string>(2, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_NoFilesSent").Replace("FTP", "MQTT"), mqttFailed)));
                }
                else if (mqttFailed > 0)
                {
                    messages.Add(new KeyValuePair<int, string>(1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_SomeFilesSent").Replace("FTP", "MQTT"), mqttSent, mqttFailed)));
                }
                else if (mqttSent > 0)
                {
                    messages.Add(new KeyValuePair<int, string>(-1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_AllFilesSent").Replace("FTP", "MQTT"), mqttSent)));
                }
            }
        }

        // When the log gives no recognised outcome, an internet connection failure is reported.
        if (messages.Count == 0)
        {
            messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPPUnableToConnectToInternet")));
        }

        // The collected messages are shown in one dialog with an OK button, after all the replies
        // have been scanned.
        ViewServices.getInstance().ShowMessage(TranslationManager.Default.t("CBridgeBox_TestRetrieve_Title"), VMessageBox.GetHtmlFromList(messages), MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
    }

    private void treatConnectSequence(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
    {
        try
        {
            // Second stage of a connect sequence, driven by the tag of the finished composite.
            // "connect1" builds a "connect2" composite of follow-up actions after asking the user.
            // "connect2" handles the firmware question and the default configuration. Exceptions
            // are swallowed, so StateChanged carries on.
            string tag = ((action.getTag() is string) ? ((string)action.getTag()) : null);
            object[] results = result as object[];
            if (action is CompositeActionParameters && tag != null && tag.StartsWith("connect") && results != null)
            {
                if (tag == "connect1")
                {
                    ControllerServices.getInstance().setActiveDevice(getUniqueViewId());
                    CompositeActionParameters ?compositeActionParameters = new CompositeActionParameters();
                    compositeActionParameters.setTag("connect2");
                    try
                    {
                        // The first result of the composite is a device state whose inner state
                        // provides the device date, the UTC flag and the state date.
                        DateTime deviceDate = ((IDeviceStateDate)((global::com.zalrenex.wijilib.DeviceState)results[0]).InnerState).DeviceDate;
                        bool dateIsUtc = ((IDeviceStateDate)((global::com.zalrenex.wijilib.DeviceState)results[0]).InnerState).DateIsUtc;
                        DateTime stateDate = ((IDeviceStateDate)((global::com.zalrenex.wijilib.DeviceState)results[0]).InnerState).StateDate;
                        // The offset is device time minus state time, both in UTC. A device year
                        // of 2000 or earlier means the clock was reset, and setting the date is
                        // queued without asking.
                        TimeSpan timeSpan = deviceDate.ToUniversalTime() - stateDate.ToUniversalTime();
                        Trace.TraceInformation("Get Date : system=" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " / sensor=" + deviceDate.ToString("yyyy/MM/dd HH:mm:ss") + (dateIsUtc ? " (utc)" : ""));
                        if (deviceDate.Year <= 2000)
                        {
                            getDeviceModel().setMaximumTimeOffset((int)timeSpan.TotalSeconds);
                            // The answer to this question is not used, and SetDate is queued in
                            // either case.
                            ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Title"), string.Format(TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_TextResetted"), deviceDate), true);
                            compositeActionParameters.addActionParameters(SetDate.instance);
                        }
                        else if (timeSpan.TotalMinutes < -5.0 || timeSpan.TotalMinutes > 5.0)
                        {
                            // Beyond five minutes either way, for example at +600 s, the offset is
                            // recorded and the user is asked. The lead text is used for a positive
                            // offset and the late text for a negative one. Within five minutes
                            // nothing is queued.
                            getDeviceModel().setMaximumTimeOffset((int)timeSpan.TotalSeconds);
                            if (ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Title"), string.Format(TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Question"), stateDate, string.Format((timeSpan.TotalSeconds > 0.0) ? TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Lead") : TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Late"), StringUtilities.getTimeSpanString(timeSpan, null, false, true)))))
                            {
                                compositeActionParameters.addActionParameters(SetDate.instance);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // When the date cannot be read, setting the date is queued as well.
                        Trace.TraceError("Error On Date when loading device : {0}\n{1}", ex, ex.StackTrace);
                        Trace.TraceInformation("Error On Date when loading device : {0}\n{1}", ex, ex.StackTrace);
                        compositeActionParameters.addActionParameters(SetDate.instance);
                    }

                    // The state known for this device on the link decides between the bridge-box
                    // path and the level-sensor path. With any other state, or none, no measure
                    // step is added.
                    global::com.zalrenex.wijilib.DeviceState sensorInfoState = com.getSensorInfoState(getDeviceId());
                    if (sensorInfoState != null && sensorInfoState.InnerState is BridgeBoxState)
                    {
                        if (((BridgeBoxState)sensorInfoState.InnerState).HasMainData)
                        {
                            // For a bridge box holding data, the question is asked with -1 as the
                            // measure count and zero for the other counts.
                            AskGetMeasuresResponses askGetMeasuresResponses = ViewServices.getInstance().AskGetMeasures(-1, 0, 0, false);
                            bool deleteAfter = askGetMeasuresResponses == AskGetMeasuresResponses.GetBackAndDelete;
                            if (askGetMeasuresResponses != AskGetMeasuresResponses.Nothing)
                            {
                                IActionParameters ?actionParameters = CommunicationServices.getInstance().GetAction_RetrieveDataFiles(_deviceModel, true, false, true);
                                actionParameters.setName("GetMeasures");
                                compositeActionParameters.addActionParameters(actionParameters);
                                if (deleteAfter)
                                {
                                    // The "DeleteMeasures" tag makes the GetMeasures branch of
                                    // StateChanged launch a delete after the files are read.
                                    actionParameters.setTag("DeleteMeasures");
                                }
                            }
                            else if (getDeviceModel().getLoadedFiles() != null)
                            {
                                ConfigFileInfo ?info = SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), DateTime.Now, true, false);
                                Settings.Instance.UpdateSensorNames(_deviceModel.getDeviceId(), _deviceModel.getCurrentParams().getName());
                                ViewServices.getInstance().updateDeviceList(getDeviceId(), _deviceModel.getCurrentParams().getName(), null, info);
                            }
                        }
                        else
                        {
                            ConfigFileInfo ?info2 = SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), DateTime.Now, true, false);
                            Settings.Instance.UpdateSensorNames(_deviceModel.getDeviceId(), _deviceModel.getCurrentParams().getName());
                            ViewServices.getInstance().updateDeviceList(getDeviceId(), _deviceModel.getCurrentParams().getName(), null, info2);
                        }
                    }
                    else if (sensorInfoState != null && sensorInfoState.InnerState is LevelSensorState)
                    {
                        LevelSensorState ?levelSensorState = (LevelSensorState)sensorInfoState.InnerState;
                        // Used space is total minus free. For example, 100 total and 60 free give
                        // 40 measures, and overflow counts include the counter memory.
                        int measures = levelSensorState.TotalMeasuresMemory - levelSensorState.FreeMeasuresMemory;
                        int overflows = levelSensorState.TotalOverflowMemory - levelSensorState.FreeOverflowMemory + levelSensorState.TotalCounterMemory - levelSensorState.FreeCounterMemory;
                        int frames = levelSensorState.TotalFrameMemory - levelSensorState.FreeFrameMemory;
                        int frameFiles = 0;
                        List<string> measureFiles = new List<string>();
                        List<string> overflowFiles = new List<string>();
                        if (sensor != null && sensor is SensorLinkInfo)
                        {
                            if (((SensorLinkInfo)sensor).CurrentState != null && ((SensorLinkInfo)sensor).CurrentState.InnerState != null)
                            {
                                BaseState ?innerState = ((SensorLinkInfo)sensor).CurrentState.InnerState;
                                DirStruct dir = innerState.getDir();
                                List<FileStruct> files = dir.getFiles();
                                foreach (FileStruct fileStruct in files)
                                {
                                    if (innerState.Language.isCorrectDataFile(sensor.SensorName, fileStruct.getName(), FilesTypeInfos.CurrentDatas))
                                    {
                                        measureFiles.Add(fileStruct.getName());
                                    }

                                    // A file can be counted as a measure file and, separately, as
                                    // an overflow file or a frame file, but never as both overflow
                                    // and frame.
                                    if (innerState.Language.isCorrectDataFile(sensor.SensorName, fileStruct.getName(), FilesTypeInfos.Overflow))
                                    {
                                        overflowFiles.Add(fileStruct.getName());
                                    }
                                    else if (innerState.Language.isCorrectDataFile(sensor.SensorName, fileStruct.getName(), FilesTypeInfos.Frames))
                                    {
                                        frameFiles++;
                                    }
                                }
                            }

                            // Counters are reconciled with the file listing: files with a zero
                            // counter become -1 (unknown count), and a count with no files becomes
                            // 0.
                            if (measureFiles.Count > 0 && measures == 0)
                            {
                                measures = -1;
                            }
                            else if (measureFiles.Count == 0 && measures > 0)
                            {
                                measures = 0;
                            }

                            if (overflowFiles.Count > 0 && overflows == 0)
                            {
                                overflows = -1;
                            }
                            else if (overflowFiles.Count == 0 && overflows > 0)
                            {
                                overflows = 0;
                            }

                            if (frameFiles > 0 && frames == 0)
                            {
                                frames = -1;
                            }
                            else if (frameFiles == 0 && frames > 0)
                            {
                                frames = 0;
                            }
                        }

                        // Frames are not part of this test, and they are passed to the question as
                        // 0.
                        if (measures != 0 || overflows != 0)
                        {
                            AskGetMeasuresResponses askGetMeasuresResponses = ViewServices.getInstance().AskGetMeasures(measures, overflows, 0, false);
                            bool deleteAfter = askGetMeasuresResponses == AskGetMeasuresResponses.GetBackAndDelete;
                            if (askGetMeasuresResponses != AskGetMeasuresResponses.Nothing)
                            {
                                // Only the files classified as measure files are read in this
                                // step.
                                IActionParameters ?actionParameters = CommunicationServices.getInstance().GetAction_ReadFiles(measureFiles.ToArray());
                                actionParameters.setName("GetMeasures");
                                compositeActionParameters.addActionParameters(actionParameters);
                                if (deleteAfter)
                                {
                                    actionParameters.setTag("DeleteMeasures");
                                }
                            }
                            else
                            {
                                ConfigFileInfo ?info3 = SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), DateTime.Now, true, false);
                                Settings.Instance.UpdateSensorNames(_deviceModel.getDeviceId(), _deviceModel.getCurrentParams().getName());
                                ViewServices.getInstance().updateDeviceList(getDeviceId(), _deviceModel.getCurrentParams().getName(), null, info3);
                            }
                        }
                        else
                        {
                            ConfigFileInfo ?info4 = SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), DateTime.Now, true, false);
                            Settings.Instance.UpdateSensorNames(_deviceModel.getDeviceId(), _deviceModel.getCurrentParams().getName());
                            ViewServices.getInstance().updateDeviceList(getDeviceId(), _deviceModel.getCurrentParams().getName(), null, info4);
                        }
                    }

                    // Follow-up actions are launched as "connect2". The firmware check and default
                    // configuration run then; when there is nothing to launch, they run directly.
                    if (compositeActionParameters.getActionParameters().Length != 0)
                    {
                        CommunicationServices.getInstance().LaunchAction(compositeActionParameters);
                    }
                    else if (!testFreeMemoryBeforeUpgrade() || !CommunicationServices.getInstance().AskUpdateFirmwareAsync(getDeviceModel().getDeviceState()))
                    {
                        // When the free-memory test passes, the firmware question is asked. The
                        // default configuration is skipped only when that question returns true.
                        ApplyDefaultConfigurationIfExists(force: false);
                    }
                }
                else if (tag == "connect2")
                {
                    if (!testFreeMemoryBeforeUpgrade() || !CommunicationServices.getInstance().AskUpdateFirmwareAsync(getDeviceModel().getDeviceState()))
                    {
                        ApplyDefaultConfigurationIfExists(force: false);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public bool DoActionShowPopup(bool block, string name, string ?ack)
    {
        if (block && name != null)
        {
            // A "__" block is virtual. It is first cleared in the UI, then sent again with the
            // content filled in by the virtual-block helper, before being shown.
            if (name.StartsWith("__"))
            {
                JObject message = new JObject();
                JsonUtilities.updateJPropertyString(message, "type", "CHANGE");
                if (!string.IsNullOrEmpty(ack))
                {
                    JsonUtilities.updateJPropertyString(message, "ackid", ack);
                }

                message["data"] = new JObject();
                message["data"]["blocks"] = new JObject();
                // A null block value clears the block in the page before the filled-in version is
                // sent with the same message object.
                message["data"]["blocks"][name] = null;
                _webService.SendText(message.ToString());
                _vbh.getVirtualBlockToShow(name, (JObject)message["data"]["blocks"]);
                _webService.SendText(message.ToString());
            }

            // Virtual and ordinary blocks both end with a BLOCK_SHOW message that names the block.
            JObject ?showBlock = new JObject();
            JsonUtilities.updateJPropertyString(showBlock, "type", "BLOCK_SHOW");
            if (!string.IsNullOrEmpty(ack))
            {
                JsonUtilities.updateJPropertyString(showBlock, "ackid", ack);
            }

            JsonUtilities.updateJPropertyString(showBlock, "id", name);
            _webService.SendText(showBlock.ToString());
            return true;
        }

        // False is returned when block is false or the name is null, and nothing is sent in that
        // case.
        return false;
    }

    protected void PromptIfModemUnpluggedWithSendConfig()
    {
        // The modem prompt is deferred while no web service exists. It is shown later by
        // TryFlushPendingModemUnpluggedPrompt.
        if (!ShouldPromptModemUnpluggedWithSendConfig())
        {
            // A prompt that no longer applies also cancels any deferred one.
            _pendingModemUnpluggedPrompt = false;
            return;
        }

        if (_webService == null)
        {
            _pendingModemUnpluggedPrompt = true;
            return;
        }

        _pendingModemUnpluggedPrompt = false;
        Dictionary<string, string> extraButtons = new Dictionary<string, string>();
        extraButtons["modem-unplugged-remove-send"] = TranslationManager.Default.t("_.device.modem.unplugged.removeSend");
        extraButtons["modem-unplugged-retry"] = TranslationManager.Default.t("_.device.modem.unplugged.retry");
        // The two extra buttons and the close-configuration button carry ids that DoAction handles
        // when the page sends them back.
        _webService.SendShowModal(TranslationManager.Default.t("_.device.modem.unplugged.message"), TranslationManager.Default.t("_.device.modem.unplugged.title"), "WARNING", extraButtons, false, TranslationManager.Default.t("_.device.modem.unplugged.closeConfig"), "modem-unplugged-close-config");
    }

    protected void TryFlushPendingModemUnpluggedPrompt()
    {
        if (_pendingModemUnpluggedPrompt)
        {
            PromptIfModemUnpluggedWithSendConfig();
        }
    }

    public bool DoAction(string actionName, string? ackId)
    {
        // Modem prompt buttons and "discard" are handled before any field lookup. Each closes the
        // modal, and "discard" does nothing more.
        if (actionName.Equals("modem-unplugged-remove-send", StringComparison.OrdinalIgnoreCase) ||
            actionName.Equals("modem-unplugged-retry", StringComparison.OrdinalIgnoreCase) ||
            actionName.Equals("modem-unplugged-close-config", StringComparison.OrdinalIgnoreCase) ||
            actionName.Equals("discard", StringComparison.OrdinalIgnoreCase))
        {
            _webService?.SendHideModal();
            if (actionName.Equals("modem-unplugged-remove-send", StringComparison.OrdinalIgnoreCase))
            {
                HandleModemUnpluggedRemoveSend();
            }
            else if (actionName.Equals("modem-unplugged-retry", StringComparison.OrdinalIgnoreCase))
            {
                HandleModemUnpluggedRetry();
            }
            else if (actionName.Equals("modem-unplugged-close-config", StringComparison.OrdinalIgnoreCase))
            {
                HandleModemUnpluggedCloseConfig();
            }

            return true;
        }
        // From here on the name is the stored field path. The node, the definition and the
        // template are looked up by it, and each of them may be null.
        actionName = InOutController.translateVirtualFromUi(actionName);
        IFieldNode ?node = ((NewParamsHolder)getParams()).getOptionNode(actionName);
        IFieldInfoWithContext ?def = getParams().getDefinition(actionName);
        IBlockInfo ?template = getParams().getTemplateFromName(actionName);
        // A bare block name with no matching field falls back to the template's default action
        // inside that block.
        if (def == null && actionName.IndexOf('.') < 0 && template != null && !string.IsNullOrEmpty(template.getDefaultActionName()))
        {
            // For example, block "b2" whose template's default action is "Run" is looked up as
            // "b2.Run".
            node = ((NewParamsHolder)getParams()).getOptionNode(actionName + "." + template.getDefaultActionName());
            def = getParams().getDefinition(actionName + "." + template.getDefaultActionName());
        }
        // The virtual-block helper gets the first chance at the action, after the default-action
        // fallback.
        if (_vbh.treatAction(actionName, ackId))
        {
            return true;
        }

        if (def != null)
        {
            // The "save" tag chooses the files to save first: true or "1" gives null (all), false
            // gives an empty list (none), and otherwise a comma list renamed for renumbered
            // blocks.
            object ?saveTag = (def.hasTags() ? node.getTagValue("save") : null);
            if (saveTag is double)
            {
                // A numeric tag counts as a boolean: 0 means no files to save, and any other value
                // means all files.
                saveTag = (double)saveTag != 0.0;
            }

            // For example, save=0 gives an empty list, so no password check happens. save="a,b"
            // gives ["a","b"], with renumbered block files substituted on the next step.
            string[] saveFiles = ((saveTag is bool) ? (((bool)saveTag) ? null : new string[0]) : ("1".Equals(saveTag) ? null : (def.hasTags() ? def.getTags().getValueArrayOrByDelimiter("save", ",", def.getMathContext()) : new string[0])));
            SortedList<string, string> renumberedFiles = null;
            if (node != null)
            {
                renumberedFiles = node.getBlock().getFilesRenumbered();
            }

            StringUtilities.replaceInStrings(saveFiles, renumberedFiles);
            // A password check applies only when something will be saved (null or non-empty).
            if (saveFiles == null || saveFiles.Length != 0)
            {
                if (ShowModalIfPasswordRequired(false))
                {
                    return true;
                }
            }

            bool diag = def.hasTags() ? def.getTags().getb("diag", def.getMathContext()) : false;
            string popup = ((!def.hasTags()) ? null : def.getTags().gets("popupOpen", def.getMathContext()));
            string popupBloc = def.hasTags() ? def.getTags().gets("popupBloc", def.getMathContext()) : null;
            // popupBloc takes precedence over every other kind of action.
            if (popupBloc != null)
            {
                return DoActionShowPopup(true, popupBloc, ackId);
            }

            // A field with a popupOpen tag but no popupBloc tag takes no action here, and false is
            // returned.
            if (popup == null)
            {
                if (def.getType() == ConfigType.Report)
                {
                    object value = getParams().getValue(actionName);
                    // With a page the table is edited there: opened with its columns, its rows come back
                    // with CLOSE_EDITABLE_TABLE.
                    if (_webService != null)
                    {
                        var resource = new AdvancedResourceManager(def.getTemplate().getResourceManager());
                        string[] titles = def.hasTags() ? def.getTags().getValueArrayOrByDelimiter("column", ",", def.getMathContext()) : new string[0];
                        // The column titles come from the "column" tag, each resolved with the
                        // template's resources. The current value is passed as text, and the
                        // edited rows come back later from the page.
                        _webService.SendOpenTable(actionName, titles.Select(t => new TableControl.ColumnInfo(t, resource)).ToArray(), value?.ToString(), ackId);
                        return true;
                    }
                    object newValue = WebWForms.Instance.showVTable(def, value);
                    // An unchanged reference from the table editor means it was cancelled, and
                    // nothing is sent.
                    if (value == newValue)
                    {
                        return false;
                    }

                    getParams().beginTRansaction(TransactionOrigin.UI);
                    getTemplatedParams().setValue(actionName, newValue, true);
                    ITransaction ?transaction = getParams().commitTransaction();
                    sendChanges(transaction, ackId, changing: false);
                    return true;
                }

                if (def.getType() == ConfigType.CertificateManagement && node.getBlock() != null && actionName.Contains(":"))
                {
                    string ?blockName = node.getBlock().blockName();
                    string[] registerInfo = actionName.Split(':')[1].Split('\t');
                    if (blockName == null || registerInfo[0] == null || !registerInfo[0].StartsWith("r"))
                    {
                        return false;
                    }

                    // The register info is tab-separated: [0] the function ("r3" selects code 3,
                    // other values code 4), [2] the address, [3] the type (f, s.. or u..), [7] the
                    // byte order. 32-bit types and "f" read 2 registers.
                    string valueType = ((registerInfo[3] == "f") ? "f" : (registerInfo[3].Contains("s") ? "s" : "u"));
                    // For example, "r4" with type "s16" reads one signed register with code 4,
                    // while type "f" reads two registers as a float.
                    double functionCode = ((registerInfo[0] == "r3") ? 3.0 : 4.0);
                    string byteOrder = registerInfo[7].ToLower();
                    // The slave id and the supply settings are read from sibling fields of the
                    // same block.
                    double slaveId = (double)getParams().getValue(blockName + ".ModbusSlaveId", ParamReturnType.ALL);
                    double address = double.Parse(registerInfo[2]);
                    double registerCount = ((registerInfo[3] == "f" || registerInfo[3] == "s32" || registerInfo[3] == "u32") ? 2 : 1);
                    bool supplyUse = PHU.asBool(getParams().getValue(blockName + ".Supply_Use", ParamReturnType.ALL), false);
                    double supplyPeriph = (double)getParams().getValue(blockName + ".Supply_Periph", ParamReturnType.ALL);
                    double supplyDuration = (double)getParams().getValue(blockName + ".Supply_Duration", ParamReturnType.ALL);
                    LaunchModbusRead(valueType, byteOrder, slaveId, address, registerCount, supplyUse, supplyPeriph, supplyDuration, functionCode);
                    return true;
                }

                string controlType = def.getControlType();
                // An "action" tag on the node overrides the control type of the definition.
                if (node != null && node.getTagValue("action") != null)
                {
                    controlType = PHU.asString(node.getTagValue("action"));
                }

                switch (controlType)
                {
                    case "DoProcess":
                        {
                            // The commands are computed with renumbered block names. The
                            // translations for the displayed values travel with the DoProcess
                            // action and are read back in StateChanged.
                            LaunchDoProcess(calcProcessCommands(def, renumberedFiles, out Dictionary<string, string> displayedValuesTranslations), saveFiles, displayedValuesTranslations);
                            return true;
                        }
                    case "TestLora":
                        {
                            // An empty command becomes null, and renumbered block names are
                            // substituted into a non-null command.
                            string command = def.getTags().gets("command", def.getMathContext());
                            if (string.IsNullOrEmpty(command))
                            {
                                command = null;
                            }

                            if (command != null && renumberedFiles != null)
                            {
                                command = StringUtilities.replaceInString(command, renumberedFiles);
                            }

                            LaunchLoraAction(LoraAction.LoraOperation.Test, command, saveFiles, null, null);
                            return true;
                        }
                    case "LoraAction":
                        {
                            // The operation tag is compared case-insensitively. A missing or
                            // unknown name keeps Test.
                            string operationName = def.getTags().gets("operation", def.getMathContext());
                            LoraAction.LoraOperation operation = LoraAction.LoraOperation.Test;
                            if (!string.IsNullOrEmpty(operationName))
                            {
                                if (operationName.Equals("Join", StringComparison.OrdinalIgnoreCase))
                                {
                                    operation = LoraAction.LoraOperation.Join;
                                }
                                else if (operationName.Equals("SetAdr", StringComparison.OrdinalIgnoreCase))
                                {
                                    operation = LoraAction.LoraOperation.SetAdr;
                                }
                                else if (operationName.Equals("SetSf", StringComparison.OrdinalIgnoreCase))
                                {
                                    operation = LoraAction.LoraOperation.SetSf;
                                }
                            }

                            string command = def.getTags().gets("command", def.getMathContext());
                            if (string.IsNullOrEmpty(command))
                            {
                                command = null;
                            }

                            if (command != null && renumberedFiles != null)
                            {
                                command = StringUtilities.replaceInString(command, renumberedFiles);
                            }

                            bool? adrEnabled = null;
                            int? spreadingFactor = null;
                            if (operation == LoraAction.LoraOperation.SetAdr)
                            {
                                string adrValue = def.getTags().gets("adrValue", def.getMathContext());
                                // adrValue is parsed with bool.TryParse, so only "true" or "false"
                                // set it. An unparsable value leaves it null.
                                if (!string.IsNullOrEmpty(adrValue) && bool.TryParse(adrValue, out var parsedAdr))
                                {
                                    adrEnabled = parsedAdr;
                                }
                            }
                            else if (operation == LoraAction.LoraOperation.SetSf)
                            {
                                string sfValue = def.getTags().gets("sfValue", def.getMathContext());
                                if (!string.IsNullOrEmpty(sfValue) && int.TryParse(sfValue, out var parsedSf))
                                {
                                    spreadingFactor = parsedSf;
                                }
                            }

                            LaunchLoraAction(operation, command, saveFiles, adrEnabled, spreadingFactor);
                            return true;
                        }
                    case "DoClick":
                        {
                            IFieldParamNode ?param = node.getParam("tags.&onclick");
                            if (param != null)
                            {
                                getParams().beginTRansaction(TransactionOrigin.UI);
                                try
                                {
                                    // The onclick expression is evaluated inside a transaction. An
                                    // exception is ignored, and whatever it changed before failing
                                    // is still committed and sent.
                                    param.updateValue();
                                }
                                catch (Exception)
                                {
                                }

                                ITransaction ?transaction2 = getParams().commitTransaction();
                                sendChanges(transaction2, ackId, changing: false);
                            }

                            return true;
                        }
                    case "DoAction":
                        {
                            SortedDictionary<string, string>? sortedDictionary = def.getTags().getValueDictionary("command", def.getMathContext());
                            // The command values are joined with newlines in key order, because
                            // the dictionary is sorted. When that text is empty, the extra
                            // commands are used.
                            string commandText = string.Join("\n", new List<string>(sortedDictionary.Values).ToArray());
                            if (string.IsNullOrEmpty(commandText))
                            {
                                string[] extraCommands = def.getsa(FView.extra);
                                if (extraCommands != null)
                                {
                                    commandText = string.Join("\n", extraCommands);
                                }
                            }

                            commandText = StringUtilities.replaceInString(commandText, renumberedFiles);
                            WijiCommand[] commands = WijiCommand.getWijiCommands(commandText).ToArray();
                            string[] toFind = def.getTags().getsa("toFind", def.getMathContext());
                            if (toFind != null && toFind.Length == 0)
                            {
                                // An empty search list becomes null, so LaunchAction receives
                                // either search terms or nothing.
                                toFind = null;
                            }

                            LaunchAction(commands, diag, saveFiles, toFind);
                            return true;
                        }
                    case "ModemDiag":
                        WebWForms.Instance.showVDiagModem(_deviceModel);
                        return true;
                    case "TestRetrieve":
                        {
                            string command = def.getTags().gets("command", def.getMathContext());
                            if (string.IsNullOrEmpty(command))
                            {
                                command = null;
                            }
                            else
                            {
                                if (command.Contains("sh -s"))
                                {
                                    // Shell tests are wrapped so that debug logging is enabled
                                    // before the command and disabled after it.
                                    command = "config log -l 1\r\nconfig dbg -e\r\n" + command + "\r\nconfig dbg -d";
                                }
                            }

                            if (command != null && renumberedFiles != null)
                            {
                                command = StringUtilities.replaceInString(command, renumberedFiles);
                            }

                            LaunchTestRetrieve(command, 1000, saveFiles);
                            return true;
                        }
                    case "SmsTest":
                        {
                            string phone = def.getTags().gets("phone", def.getMathContext());
                            // Without a "phone" tag, the field's own value is used as the number.
                            if (phone == null)
                            {
                                phone = PHU.asString(getParams().getValue(actionName));
                            }

                            LaunchSendSms(phone, saveFiles);
                            return true;
                        }
                    case "V2GetMeasure":
                        {
                            // The sensor's settings are its block's, as the calibration's: "b1.m" gives "b1".
                            IUsCapabilities uSCapabilities = new USCapabilities(_deviceModel, actionName.Split('.')[0]);
                            LaunchV2GetUsMeasurement(uSCapabilities);
                            return true;
                        }
                    case "GCalibrate":
                        {
                            object calibration = getParams().getValue(actionName);
                            calibration = WebWForms.Instance.showGCalibrate(def, calibration, _deviceModel, saveFiles);
                            getParams().beginTRansaction(TransactionOrigin.UI);
                            getParams().setValue(actionName, calibration, true, true);
                            ITransaction ?transaction3 = getParams().commitTransaction();
                            sendChanges(transaction3, ackId, changing: false);
                            // This case ends with break instead of return. After the change is
                            // sent, the cert check below does not match and false is returned.
                            break;
                        }
                    case "pin":
                        LaunchSetModemConfig(null, getParams().getValue(actionName) as string, null, saveFiles, true);
                        return true;
                    case "apn":
                        LaunchSetModemConfig(null, null, getParams().getValue(actionName) as string, saveFiles, true);
                        return true;
                    case "rat_apn_pin":
                        {
                            // Each of rat, pin and apn is passed as null when its tag is empty, so
                            // only the non-empty settings are given to LaunchSetModemConfig.
                            string? apn = PHU.asString(node.getTagValue("apn"));
                            if (string.IsNullOrEmpty(apn))
                            {
                                apn = null;
                            }

                            string pin = PHU.asString(node.getTagValue("pin"));
                            if (string.IsNullOrEmpty(pin))
                            {
                                pin = null;
                            }

                            string rat = PHU.asString(node.getTagValue("rat"));
                            if (string.IsNullOrEmpty(rat))
                            {
                                rat = null;
                            }

                            LaunchSetModemConfig(rat, pin, apn, saveFiles, false);
                            return true;
                        }
                    case "rat":
                        LaunchSetModemConfig(getParams().getValue(actionName) as string, null, null, saveFiles, true);
                        return true;
                    case "VCalibrate":
                        {
                            bool canCalibrate = true;
                            if (actionName.IndexOf('.') > 0)
                            {
                                // Calibration works on the block, so "b1.cal" is reduced to "b1".
                                actionName = actionName.Substring(0, actionName.IndexOf('.'));
                            }

                            IUsCapabilities uSCapabilities = new USCapabilities(_deviceModel, actionName);
                            if (!DeviceInformations.isBridgeBox(getDeviceId()))
                            {
                                // On devices other than bridge boxes, calibration is blocked while
                                // recording.
                                object isRecording = getDeviceModel().getCurrentParams().getTemplatedParams().getValue("//state/IsRecording", false);
                                if (isRecording is bool && (bool)isRecording)
                                {
                                    canCalibrate = false;
                                }
                            }

                            // Calibration runs with the block's capabilities and the recording
                            // check, and the parameter view is refreshed afterwards.
                            ControllerServices.getInstance().GetCalibrate().Calibrate(uSCapabilities, canCalibrate);
                            refreshParamsView();
                            return true;
                        }
                    case "activate_password":
                        {
                            // When the password manager returns null, no request is launched.
                            string password = DevicePasswordManager.ActivatePassword(_deviceModel.getDeviceId(), false);
                            if (password != null)
                            {
                                LaunchPasswordRequestAction(PasswordAction.PasswordOperation.Activate, password);
                            }

                            return true;
                        }
                    case "deactivate_password":
                        LaunchPasswordRequestAction(PasswordAction.PasswordOperation.Deactivate, null);
                        return true;
                    case "change_password":
                        {
                            string password = DevicePasswordManager.ChangePassword(_deviceModel.getDeviceId(), false);
                            if (password != null)
                            {
                                LaunchPasswordRequestAction(PasswordAction.PasswordOperation.Change, password);
                            }

                            return true;
                        }
                    default:
                        def.getCommand();
                        break;
                }

                // Control types of the form "cert-<op>" are resolved after the switch, and an
                // unknown op returns false.
                if (controlType.StartsWith("cert-"))
                {
                    // For example, "cert-loadrt" gives "loadrt". The operation starts as
                    // GetCertificateInfo but is always reassigned or returns in the switch below.
                    string certAction = controlType.Split('-')[1].ToLower();
                    string? filePath = null;
                    bool requiresFile = false;
                    var certOperation = CertificateAction.CertificateOperation.GetCertificateInfo;

                    switch (certAction.ToLower())
                    {
                        case "cleanall":
                            certOperation = CertificateAction.CertificateOperation.CleanAll;
                            break;
                        case "cleanrt":
                            certOperation = CertificateAction.CertificateOperation.CleanRtList;
                            break;
                        case "cleanit":
                            certOperation = CertificateAction.CertificateOperation.CleanItList;
                            break;
                        case "cleanct":
                            certOperation = CertificateAction.CertificateOperation.CleanCtList;
                            break;
                        case "loadrt":
                            certOperation = CertificateAction.CertificateOperation.LoadRtList;
                            requiresFile = true;
                            break;
                        case "loadit":
                            certOperation = CertificateAction.CertificateOperation.LoadItList;
                            requiresFile = true;
                            break;
                        case "loadct":
                            certOperation = CertificateAction.CertificateOperation.LoadCtList;
                            requiresFile = true;
                            break;
                        case "info":
                            certOperation = CertificateAction.CertificateOperation.GetCertificateInfo;
                            break;
                        case "verifall":
                            certOperation = CertificateAction.CertificateOperation.VerifyAll;
                            break;
                        case "verifrt":
                            certOperation = CertificateAction.CertificateOperation.VerifyRtList;
                            break;
                        case "verifit":
                            certOperation = CertificateAction.CertificateOperation.VerifyItList;
                            break;
                        case "verifct":
                            certOperation = CertificateAction.CertificateOperation.VerifyCtList;
                            break;
                        case "createkey":
                            certOperation = CertificateAction.CertificateOperation.CreateKey;
                            break;
                        case "checkkey":
                            certOperation = CertificateAction.CertificateOperation.CheckKey;
                            break;
                        case "exportcsr":
                            certOperation = CertificateAction.CertificateOperation.ExportCsr;
                            break;
                        default:
                            System.Diagnostics.Trace.TraceWarning($"Unknown certificate action: {certAction}");
                            return false;
                    }

                    if (requiresFile)
                    {
                        // Load operations need a PEM or CER file, which is chosen with a
                        // single-selection dialog.
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.CheckFileExists = true;
                        openFileDialog.Multiselect = false;
                        openFileDialog.Filter = "*.pem;*.cer|*.pem;*.cer";
                        openFileDialog.FilterIndex = 1;
                        openFileDialog.Title = TranslationManager.Default.t($"_.device.cert.select_file.{certOperation.ToString().ToLower()}.title");

                        // Show the dialog on the UI thread
                        var mainForm = ViewServices.getMainForm();
                        // File dialogs must be shown on the UI thread, so the call is marshalled
                        // when needed. filePath is captured by the delegate.
                        if (mainForm.InvokeRequired)
                        {
                            mainForm.Invoke(new MethodInvoker(() =>
                            {
                                if (openFileDialog.ShowDialog(mainForm) == DialogResult.OK)
                                {
                                    filePath = openFileDialog.FileName;
                                }
                            }));
                        }
                        else
                        {
                            if (openFileDialog.ShowDialog(mainForm) == DialogResult.OK)
                            {
                                filePath = openFileDialog.FileName;
                            }
                        }

                        // A cancelled file selection aborts the certificate action.
                        if (string.IsNullOrEmpty(filePath))
                        {
                            return false;
                        }
                    }

                    // The CSR export needs a confirmation first
                    if (certOperation == CertificateAction.CertificateOperation.ExportCsr)
                    {
                        string warningMessage = TranslationManager.Default.t("_.device.cert.exportcsr.warning.message");
                        string warningTitle = TranslationManager.Default.t("_.device.cert.exportcsr.warning.title");

                        // The result starts as OK, and only an explicit Cancel from the dialog
                        // aborts the export.
                        DialogResult result = DialogResult.OK;
                        var mainForm = ViewServices.getMainForm();
                        if (mainForm != null && mainForm.InvokeRequired)
                        {
                            mainForm.Invoke(new MethodInvoker(() =>
                            {
                                result = MessageBox.Show(
                                    mainForm,
                                    warningMessage,
                                    warningTitle,
                                    MessageBoxButtons.OKCancel,
                                    MessageBoxIcon.Warning);
                            }));
                        }
                        else if (mainForm != null)
                        {
                            result = MessageBox.Show(
                                mainForm,
                                warningMessage,
                                warningTitle,
                                MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Warning);
                        }
                        else
                        {
                            result = MessageBox.Show(
                                warningMessage,
                                warningTitle,
                                MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Warning);
                        }

                        if (result == DialogResult.Cancel)
                        {
                            return false;
                        }

                        // The chosen file path, or null for operations without a file, is passed
                        // together with the files to save.
                        LaunchCertificateAction(certOperation, filePath, saveFiles);

                    }
                    else
                    {
                        LaunchCertificateAction(certOperation, filePath, saveFiles);
                    }

                    return true;
                }
            }
        }

        return false;
    }

    public bool ShowModalIfPasswordRequired(bool noWarning = false)
    {
        _deviceModel?.getDeviceState()?.SyncPasswordProtectedFromManager();
        IJIDeviceState? deviceState = _deviceModel?.getDeviceState();
        global::com.zalrenex.wijilib.BridgeBoxState? bridgeBoxState = ((deviceState != null) ? deviceState.getWijiState() : null) as global::com.zalrenex.wijilib.BridgeBoxState;
        // The modal is shown only when a password is required but not yet set. The state is synced
        // from the password manager first.
        if (bridgeBoxState == null || !bridgeBoxState.IsPasswordRequired || bridgeBoxState.IsPasswordProtected)
        {
            return false;
        }

        clickSystemButton();
        // noWarning drops the cancel-warning text in front of the message. The page's system
        // button is clicked before the modal is shown.
        getWebService().SendShowModal(((noWarning ? "" : (TranslationManager.Default.t("_.device.password.required.modal.cancelWarning") + " "))
            + TranslationManager.Default.t("_.device.password.required.modal.message")), TranslationManager.Default.t("_.device.password.required.modal.title"), "WARNING");
        return true;
    }

    protected override void HandleModemUnpluggedRemoveSend()
    {
        // When nothing was removed from the parameters, nothing else happens.
        if (!RemoveSendConfigurationFromParams())
        {
            return;
        }

        // A loaded (offline) configuration is saved locally instead of being sent to a device.
        if (isLoadedDevice())
        {
            _deviceModel.setLoadedParams(_deviceModel.getCurrentParams().toFiles(), true, true, true);
            SavedFilesManager.DEFAULT.saveConfig(_deviceModel, DateTime.Now, false, true);
            return;
        }

        // For a connected device, a password modal takes precedence over the forced save.
        if (!ShowModalIfPasswordRequired(true))
        {
            ForceSaveDeviceConfiguration();
        }
    }

    protected override void HandleModemUnpluggedCloseConfig()
    {
        WebView? webView = getWebView();
        if (webView != null && !webView.IsDisposed)
        {
            if (webView.InvokeRequired)
            {
                // The close is queued on the view's thread with BeginInvoke and does not wait.
                // Without a live web view, the base handling runs instead.
                webView.BeginInvoke(new MethodInvoker(webView.ForceClose));
            }
            else
            {
                webView.ForceClose();
            }

            return;
        }

        base.HandleModemUnpluggedCloseConfig();
    }

    public void saveViewParameters()
    {
        System.Windows.Forms.Form mainForm = ViewServices.getMainForm();
        // This call may come from a non-UI thread. The work is reposted to the UI thread and this
        // call returns at once.
        if (mainForm != null && mainForm.InvokeRequired)
        {
            mainForm.BeginInvoke(new MethodInvoker(saveViewParametersOnUiThread));
            return;
        }

        if (isLoadedDevice())
        {
            // The dialog returns the configuration name and a flag asking for a remote send. An
            // empty name is stored as null.
            KeyValuePair<string, bool> configChoice = ViewServices.getInstance().AskConfigNameWithFTP();
            bool sendRemote = configChoice.Value;
            string configName = configChoice.Key;
            if (string.IsNullOrEmpty(configName))
            {
                configName = null;
            }

            getDeviceModel().getCurrentParams().setConfigName(configName);
            _deviceModel.setLoadedParams(_deviceModel.getCurrentParams().toFiles(), true, true, true);
            SavedFilesManager.DEFAULT.saveConfig(_deviceModel, DateTime.Now, false, true);
            if (sendRemote && hasDevice())
            {
                string remoteConfigType = Settings.Instance.RemoteConfigType;
                bool notConfigured = false;
                // An unrecognised transport type leaves notConfigured false, and the remote page
                // is opened anyway.
                switch (remoteConfigType)
                {
                    case "FTP":
                        if (!Settings.Instance.HasFtpConfigured)
                        {
                            notConfigured = true;
                        }
                        break;
                    case "HTTP":
                        if (!Settings.Instance.HasHttpConfigured)
                        {
                            notConfigured = true;
                        }
                        break;
                    case "MQTT":
                        if (!Settings.Instance.HasMqttConfigured)
                        {
                            notConfigured = true;
                        }
                        break;
                }

                // A remote send with an unconfigured transport stops after the warning. The local
                // save has already happened.
                if (notConfigured)
                {
                    string message = string.Format(TranslationManager.Default.getTranslation("_.remote.config.dialog.notConfigured"), remoteConfigType);
                    Trace.TraceWarning(message);
                    MessageBox.Show(mainForm, message, TranslationManager.Default.getTranslation("_.remote.config.title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Only a controller that implements IRemoteConfigController is used. Otherwise the
                // local save stands alone.
                ICGenericPageController pageController = ControllerServices.getInstance().GetGenericPageController("_REMOTE_CONFIG_");
                if (pageController is IRemoteConfigController)
                {
                    try
                    {
                        ((IRemoteConfigController)pageController).setDevice(this);
                        using (VGenericPage page = pageController.getView())
                        {
                            page.ShowDialog();
                        }
                    }
                    catch (DevicePasswordCanceledException)
                    {
                        // A cancelled password prompt ends the remote send silently.
                        return;
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Erreur CDeviceWeb RemoteConfig: " + ex.Message + "\n" + ex.StackTrace);
                        MessageBox.Show(mainForm, "Erreur lors de l'ouverture de la configuration à distance: " + ex.Message, "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            return;
        }

        if (!hasDevice())
        {
            return;
        }

        if (_view == null)
        {
            return;
        }

        if (ShowModalIfPasswordRequired(true))
        {
            return;
        }

        // The view is disabled and the listener added before the send action is built. Every early
        // exit below re-enables the view, and after a launch StateChanged re-enables it when the
        // action ends.
        _view.setEnabled(false);
        CommunicationManager.Instance.addStateChangeListener(this);
        BaseSendFile sendAction = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, _deviceModel);
        // With no changed files, a full send is built only if the user confirms.
        if (sendAction == null || sendAction.getFileNames() == null || sendAction.getFileNames().Length == 0)
        {
            if (!ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CBridgeBox_NoChanges_Title"), TranslationManager.Default.t("CBridgeBox_NoChanges_Question")))
            {
                _view.setEnabled(true);
                return;
            }

            // The second call asks for a full send, built with true, after the user confirms that
            // there are no changes.
            sendAction = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(true, _deviceModel);
        }
        else if (!isV3() && sendAction != null && sendAction.getCommands() != null && Array.IndexOf(sendAction.getCommands(), "rec on") >= 0)
        {
            // On devices other than V3, a send containing "rec on" first asks about deleting the
            // data files.
            if (!ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Title"), TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Question")))
            {
                _view.setEnabled(true);
                return;
            }
        }

        if (sendAction != null)
        {
            CommunicationServices.getInstance().LaunchAction(sendAction);
            return;
        }

        // The view is re-enabled when even the full send could not be built.
        _view.setEnabled(true);
    }

    public IActionParameters GetActionSendChangedEncryptedFiles()
    {
        IActionParameters ?result = null;
        if (_deviceModel != null)
        {
            // The loading state is shown before the encryption parameters are reset. The returned
            // action is null when no parameter changed.
            getWebService().SetIsLoading(value: true);
            // The encryption parameters are removed before the change test, so the files they
            // affect are included in the changed set.
            _deviceModel.RemoveAllEncryptionParameters();
            if (_deviceModel.hasParametersChanged())
            {
                result = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, _deviceModel);
            }
        }
        return result;
    }

    public string getInfosId()
    {
        // Returns the templates variant of the current parameters, which follows the template
        // redirection.
        return getTemplatedParams().getTemplatesVariant();
    }

    public override void expertChanged(bool value)
    {
        // The expert level is pushed as text under "//adv". While _newParams is still null, the
        // null-conditional makes this call do nothing.
        _newParams?.OnAppStateChanged("//adv", ControllerServices.getInstance().getApplication().getExpertMode().ToString() ?? "");
    }

    public override void setModel(global::com.zalrenex.welrilio.model.IJIDevice model)
    {
        base.setModel(model);
        // A null model skips the expert push. During init this push also does nothing, because
        // _newParams is not yet set.
        if (model != null)
        {
            expertChanged(false);
        }
    }

    private void saveViewParametersOnUiThread()
    {
        // Called through BeginInvoke, so saveViewParameters runs again on the UI thread, where
        // InvokeRequired is false.
        saveViewParameters();
    }
}
