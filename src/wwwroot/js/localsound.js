/**
 * LocalSound's page client: loads the areas of the main page, follows links into Content, opens
 * popups and context menus, posts the player bar, reorders rows by drag and long-polls
 * /status/events, applying each StatusViewModel it answers.
 */
(() => {
    'use strict';

    /** Area numbers as in Features/Status/IStatusService.cs. */
    const Area = { Html: 0, Body: 1, MainNav: 2, Player: 3, Sources: 4, Content: 5, TrackRows: 6 };
    const areaNames = Object.keys(Area);
    const toggleValues = ['loop', 'random', 'mute', 'pin'];

    let lastStatus = null;
    let shownMessage = '';
    let noticeOpen = false;
    let devicesOpen = false;
    let contextNav = null;
    let calendar = null;
    let dragRows = null;
    let playerRefreshing = false;
    const areaRequests = new WeakMap();

    // ---- requests ----

    /** Sends a request; answers { ok, json } for a JSON answer, { ok, html } otherwise. */
    async function send(url, method = 'POST', body = undefined) {
        const response = await fetch(url, { method, body, credentials: 'same-origin', cache: 'no-store' });
        const text = await response.text();
        const type = response.headers.get('content-type') || '';
        if (type.includes('json') && text) {
            return { ok: response.ok, json: JSON.parse(text) };
        }
        return { ok: response.ok, html: text, status: response.status, url: response.url };
    }

    /** Posts to a URL and applies the status answer; an HTML answer is shown in Content, at the address it came from. */
    async function post(url, body) {
        try {
            const answer = await send(url, 'POST', body);
            if (!answer.ok) {
                showError(answer.json?.message || answer.status + ' ' + url);
            } else if (answer.json) {
                applyStatus(answer.json);
            } else if (answer.html) {
                const content = areaElement(Area.Content);
                content.dataset.url = answer.url;
                setHtml(content, answer.html);
            }
            return answer;
        } catch (error) {
            showError(error.message);
            return null;
        }
    }

    /** Fetches a view's HTML; null (and a message) when it fails. */
    async function getHtml(url) {
        try {
            const answer = await send(url, 'GET');
            if (!answer.ok) {
                showError(answer.json?.message || answer.status + ' ' + url);
                return null;
            }
            return answer.html ?? '';
        } catch (error) {
            showError(error.message);
            return null;
        }
    }

    function withQuery(url, name, value) {
        return url + (url.includes('?') ? '&' : '?') + name + '=' + encodeURIComponent(value);
    }

    // ---- areas ----

    function areaElement(area) {
        return document.querySelector('[data-area="' + areaNames[area] + '"]');
    }

    /** Puts HTML into an element and runs its scripts (innerHTML alone does not). */
    function setHtml(element, html) {
        element.innerHTML = html;
        for (const old of element.querySelectorAll('script')) {
            const script = document.createElement('script');
            script.textContent = old.textContent;
            old.replaceWith(script);
        }
        prepare(element);
    }

    /** Makes rows of reorderable tables draggable. */
    function prepare(root) {
        for (const row of root.querySelectorAll('tbody[data-reorder-url] > tr[data-index]')) {
            row.draggable = true;
        }
    }

    /** Re-fetches an area from its data-url; Html and Body reload the page. */
    async function refreshArea(area) {
        if (area === Area.Html || area === Area.Body) {
            location.reload();
            return;
        }
        const element = areaElement(area);
        if (!element) {
            return;
        }
        const url = element.dataset.url;
        if (!url) {
            element.innerHTML = '';
            return;
        }
        const request = {};
        areaRequests.set(element, request);
        const html = await getHtml(url);
        // An older request answering late must not overwrite a newer one.
        if (html !== null && areaRequests.get(element) === request && element.isConnected) {
            setHtml(element, html);
        }
    }

    /** Shows a URL in Content. */
    async function loadContent(url, link) {
        const content = areaElement(Area.Content);
        if (!content) {
            return;
        }
        content.dataset.url = url;
        if (link && link.closest('[data-area="Sources"]')) {
            for (const current of document.querySelectorAll('[data-area="Sources"] .link--current')) {
                current.classList.remove('link--current');
            }
            link.classList.add('link--current');
        }
        await refreshArea(Area.Content);
        content.scrollTop = 0;
    }

    // ---- status ----

    function applyStatus(status) {
        if (!status) {
            return;
        }
        lastStatus = status;
        const areas = [...new Set(status.status?.areasToRefresh || [])];
        if (status.player) {
            applyPlayer(status.player, status.library, areas.includes(Area.Player));
        }
        applyCounts(status.library);
        if (status.status) {
            applyMessage(status.status);
            applyTracks(status.status, status.library);
        }
        applyLock(status.lock, status.status);
        if (status.source?.computerDrivesChanged) {
            reloadDevices();
        }
        if (areas.includes(Area.Html) || areas.includes(Area.Body)) {
            location.reload();
            return;
        }
        for (const area of areas) {
            refreshArea(area);
        }
        if (status.openPopup) {
            openPopupById(status.openPopup);
        }
        if (status.pendingNotice) {
            openNotice();
        }
        // Views follow their own parts of the status (the rip popup its tracks).
        document.dispatchEvent(new CustomEvent('localsound:status', { detail: status }));
    }

    function applyPlayer(player, library, refreshing) {
        const root = areaElement(Area.Player);
        if (!root) {
            return;
        }
        const track = root.querySelector('.playerTrack');
        const trackId = String(library?.currentPlayQueueTrack?.id ?? '');
        const widgets = root.querySelector('.playerWidgets');
        // Another track (or radio on/off) needs the whole player bar.
        if (track && widgets && library && !refreshing && !playerRefreshing
            && (widgets.classList.contains('isRadio') !== player.isRadio || (!player.isRadio && track.dataset.trackid !== trackId))) {
            playerRefreshing = true;
            refreshArea(Area.Player).finally(() => playerRefreshing = false);
            return;
        }
        widgets?.classList.toggle('isPlaying', player.isPlaying);
        widgets?.classList.toggle('isRadio', player.isRadio);
        const position = root.querySelector('#player-position');
        if (!player.isRadio) {
            setText(root, '.playerTrack__lengthSeconds', player.lengthFormated);
            if (position && !position.matches(':active')) {
                setText(root, '.playerTrack__positionSeconds', player.positionFormated);
                setSlider(position, player.positionPercent);
            }
        }
        const volume = root.querySelector('#player-volume');
        if (volume && !volume.matches(':active')) {
            setSlider(volume, player.volumePercent);
        }
        root.querySelector('.button--playerLoop')?.classList.toggle('on', player.loop);
        root.querySelector('.button--playerRandom')?.classList.toggle('on', player.random);
        root.querySelector('.button--playerMute')?.classList.toggle('on', player.mute);
        if (root.dataset.background !== (player.backgroundStyle || '')) {
            if (root.dataset.background) {
                root.classList.remove(root.dataset.background);
            }
            root.dataset.background = player.backgroundStyle || '';
            if (player.backgroundStyle) {
                root.classList.add(player.backgroundStyle);
            }
        }
        const colors = player.ambientColors;
        if (colors) {
            const style = document.documentElement.style;
            for (const kind of ['frequent', 'contrasting']) {
                for (let index = 0; index < 6; index++) {
                    const color = colors[kind]?.[index];
                    if (color) {
                        style.setProperty('--ambient-' + kind + '-' + (index + 1), color);
                    } else {
                        style.removeProperty('--ambient-' + kind + '-' + (index + 1));
                    }
                }
            }
        }
    }

    function setText(root, selector, text) {
        const element = root.querySelector(selector);
        if (element && text != null && element.textContent !== text) {
            element.textContent = text;
        }
    }

    function setSlider(slider, percent) {
        if (slider && percent != null) {
            slider.value = percent;
            slider.style.setProperty('--value', percent + '%');
        }
    }

    /** The status line: how many tracks (cards on the card views) the view shows of the library's. */
    function applyCounts(library) {
        const line = document.querySelector('.statusLine');
        if (line && library) {
            line.textContent = (line.dataset[library.countKind] || '').replace('{0}', library.viewCount.toLocaleString())
                .replace('{1}', library.libraryCount.toLocaleString());
        }
    }

    /** Shows the current message, with its progress and cancel; the same message moving is updated in place. */
    function applyMessage(status) {
        const key = JSON.stringify([status.type, status.caption, status.messageId, status.progressPercent, status.progressCancelUrl]);
        if (key === shownMessage) {
            return;
        }
        shownMessage = key;
        const messages = document.querySelector('.messages');
        if (!messages) {
            return;
        }
        const shown = messages.querySelector('.message--status');
        const kind = JSON.stringify([status.type, status.messageId, status.progressPercent >= 0, status.progressCancelUrl]);
        if (shown?.dataset.kind === kind) {
            shown.querySelector('.message__caption').textContent = status.caption || '';
            const progress = shown.querySelector('.message__progress');
            if (progress) {
                progress.value = status.progressPercent;
            }
            return;
        }
        shown?.remove();
        if (!status.caption && !(status.progressPercent >= 0)) {
            return;
        }
        const message = document.createElement('div');
        message.className = 'message message--status message--' + (status.type || 'Information').toLowerCase();
        message.dataset.kind = kind;
        message.setAttribute('role', status.type === 'Error' ? 'alert' : 'status');
        const caption = document.createElement('span');
        caption.className = 'message__caption';
        caption.textContent = status.caption || '';
        message.append(caption);
        if (status.progressPercent >= 0) {
            const progress = document.createElement('progress');
            progress.className = 'message__progress';
            progress.max = 100;
            progress.value = status.progressPercent;
            message.append(progress);
            if (status.progressCancelUrl) {
                message.append(iconButton('message__cancel', 'fa-stop', 'Cancel', () => post(status.progressCancelUrl)));
            }
        }
        if (status.caption && status.messageId) {
            message.append(iconButton('message__close', 'fa-times', 'Close', async () => {
                message.remove();
                shownMessage = '';
                await post(withQuery('/status/dismiss', 'id', status.messageId));
            }));
        }
        messages.prepend(message);
    }

    /** A message shown by the page itself (a failed request); it goes after a while or when closed. */
    function showError(text) {
        const messages = document.querySelector('.messages');
        if (!messages) {
            return;
        }
        const message = document.createElement('div');
        message.className = 'message message--error message--local';
        message.setAttribute('role', 'alert');
        const caption = document.createElement('span');
        caption.className = 'message__caption';
        caption.textContent = text;
        message.append(caption, iconButton('message__close', 'fa-times', 'Close', () => message.remove()));
        messages.append(message);
        setTimeout(() => message.remove(), 8000);
    }

    function iconButton(className, icon, label, onClick) {
        const button = document.createElement('button');
        button.type = 'button';
        button.className = 'button button--plain ' + className;
        button.title = label;
        button.setAttribute('aria-label', label);
        button.innerHTML = '<span class="fa ' + icon + '" aria-hidden="true"></span>';
        button.addEventListener('click', onClick);
        return button;
    }

    /** The rows of tracks gone or changed, and the playing row's mark; rows name a track by its id without hyphens. */
    function applyTracks(status, library) {
        const rows = areaElement(Area.TrackRows);
        if (!rows) {
            return;
        }
        const selector = track => ':scope > tr[data-trackid="' + CSS.escape(String(track.id).replaceAll('-', '')) + '"]';
        for (const track of status.tracksToRemove || []) {
            for (const row of rows.querySelectorAll(selector(track))) {
                row.remove();
            }
        }
        const shown = (status.tracksToRefresh || []).some(track => rows.querySelector(selector(track)));
        if (shown && !(status.areasToRefresh || []).includes(Area.TrackRows)) {
            refreshArea(Area.TrackRows);
        }
        const playing = String(library?.currentPlayQueueTrack?.id ?? '').replaceAll('-', '');
        for (const row of library ? rows.querySelectorAll(':scope > tr[data-trackid]') : []) {
            row.classList.toggle('isPlaying', row.dataset.trackid === playing);
        }
    }

    /** The lock overlay blocks the page while lock.title is set. */
    function applyLock(lock, status) {
        const overlay = document.querySelector('.lock');
        if (!overlay) {
            return;
        }
        if (!lock?.title) {
            overlay.hidden = true;
            overlay.innerHTML = '';
            return;
        }
        if (overlay.hidden || !overlay.firstElementChild) {
            overlay.innerHTML = '<div class="lock__box" role="alertdialog" aria-modal="true"><h2 class="lock__title"></h2>'
                + '<p class="lock__caption"></p><progress class="lock__progress" max="100"></progress></div>';
            overlay.hidden = false;
        }
        overlay.querySelector('.lock__title').textContent = lock.title;
        overlay.querySelector('.lock__caption').textContent = lock.caption || '';
        const progress = overlay.querySelector('.lock__progress');
        if (lock.percent >= 0) {
            progress.value = lock.percent;
        } else {
            progress.removeAttribute('value');
        }
        const cancelUrl = status?.progressCancelUrl;
        let cancel = overlay.querySelector('.lock__cancel');
        if (lock.canCancel && cancelUrl && !cancel) {
            cancel = iconButton('lock__cancel', 'fa-stop', 'Cancel', () => post(overlay.dataset.cancelUrl));
            overlay.firstElementChild.append(cancel);
        } else if (!(lock.canCancel && cancelUrl) && cancel) {
            cancel.remove();
        }
        overlay.dataset.cancelUrl = cancelUrl || '';
    }

    /** Long-polls /status/events for ever, applying each answer; after a failed poll it posts /status/wake first. */
    async function pollStatus() {
        for (let failed = false; ;) {
            try {
                const answer = await send(failed ? '/status/wake' : '/status/events', failed ? 'POST' : 'GET');
                if (answer.ok && answer.json) {
                    applyStatus(answer.json);
                    failed = false;
                    continue;
                }
            } catch {
                // The server is away or restarting: try again shortly.
            }
            failed = true;
            await new Promise(resolve => setTimeout(resolve, 3000));
        }
    }

    // ---- popups ----

    /** Opens a URL's HTML in a popup; a modal one blocks the page behind a backdrop. */
    async function openPopup(url, modal = false) {
        const host = document.querySelector('.popups');
        if (!host) {
            return null;
        }
        const popup = document.createElement('div');
        popup.className = 'popup' + (modal ? ' popup--modal' : '');
        popup.dataset.url = url;
        popup.innerHTML = (modal ? '<div class="popup__backdrop"></div>' : '')
            + '<div class="popup__window" role="dialog"' + (modal ? ' aria-modal="true"' : '') + '>'
            + '<div class="popup__header"><h2 class="popup__title"></h2></div><div class="popup__body"></div></div>';
        if (!modal) {
            popup.querySelector('.popup__header').append(iconButton('popup__close', 'fa-times', 'Close', () => closePopup(popup)));
        }
        popup.returnFocus = document.activeElement;
        host.append(popup);
        const html = await getHtml(url);
        if (html === null) {
            closePopup(popup);
            return null;
        }
        setPopupContent(popup, html);
        return popup;
    }

    function setPopupContent(popup, html) {
        const body = popup.querySelector('.popup__body');
        setHtml(body, html);
        const titled = body.querySelector('[data-popup-title]');
        popup.querySelector('.popup__title').textContent = titled ? titled.dataset.popupTitle : '';
        const idHolder = body.querySelector('[data-popup-id]');
        if (idHolder) {
            popup.dataset.popupId = idHolder.dataset.popupId;
        }
        const focusHolder = body.querySelector('[data-initial-focus]');
        const focus = (focusHolder && body.querySelector(focusHolder.dataset.initialFocus))
            || body.querySelector('input:not([type=hidden]):not([disabled]), select, textarea, button:not(.hiddenDefaultButton)');
        focus?.focus();
    }

    function closePopup(popup) {
        if (!popup || !popup.isConnected) {
            return;
        }
        if (popup.dataset.url === '/notice') {
            noticeOpen = false;
        }
        popup.remove();
        if (popup.returnFocus?.isConnected) {
            popup.returnFocus.focus();
        }
    }

    function topPopup() {
        const popups = document.querySelectorAll('.popups > .popup');
        return popups[popups.length - 1] || null;
    }

    /** Opens the popup that the status asks for. */
    function openPopupById(id) {
        if (!document.querySelector('.popup[data-popup-id="' + CSS.escape(id) + '"]')) {
            openPopup(withQuery('/popup', 'id', id));
        }
    }

    /** Shows the pending notice (news, update) in a popup. */
    function openNotice() {
        if (!noticeOpen) {
            noticeOpen = true;
            openPopup('/notice');
        }
    }

    /** Posts a popup's form with fetch; a JSON answer closes the popup and reloads the one it was opened from, HTML replaces its content. */
    async function submitPopupForm(form, submitter) {
        const popup = form.closest('.popup');
        const data = new FormData(form);
        if (submitter?.name) {
            data.append(submitter.name, submitter.value);
        }
        let url = form.getAttribute('action') || popup?.dataset.url || location.pathname;
        const get = (form.getAttribute('method') || 'post').toLowerCase() === 'get';
        if (get) {
            url += (url.includes('?') ? '&' : '?') + new URLSearchParams(data);
        }
        const buttons = [...form.querySelectorAll('button[type=submit], input[type=submit]')].filter(button => !button.disabled);
        buttons.forEach(button => button.disabled = true);
        try {
            const answer = await send(url, get ? 'GET' : 'POST', get ? undefined : data);
            if (answer.json) {
                if (!answer.ok) {
                    showError(answer.json.message || answer.status + ' ' + url);
                    return;
                }
                closePopup(popup);
                applyStatus(answer.json);
                // The popup it was opened from shows what it changed (the Edit popup after tagging).
                const opener = popup?.returnFocus?.closest?.('.popup');
                const html = opener?.isConnected ? await getHtml(opener.dataset.url) : null;
                if (html !== null && opener.isConnected) {
                    setPopupContent(opener, html);
                }
            } else if (popup && answer.html) {
                setPopupContent(popup, answer.html);
            } else if (!answer.ok) {
                showError(answer.status + ' ' + url);
            }
        } catch (error) {
            showError(error.message);
        } finally {
            buttons.forEach(button => button.isConnected && (button.disabled = false));
        }
    }

    // ---- main nav ----

    function closeMainNav(except) {
        for (const item of document.querySelectorAll('.mainNavItem--open')) {
            if (item !== except) {
                item.classList.remove('mainNavItem--open');
                item.querySelector('.mainNavItem__caption')?.setAttribute('aria-expanded', 'false');
            }
        }
    }

    async function toggleMainNavItem(item) {
        const caption = item.querySelector('.mainNavItem__caption');
        const open = !item.classList.contains('mainNavItem--open');
        closeMainNav(item);
        item.classList.toggle('mainNavItem--open', open);
        caption?.setAttribute('aria-expanded', String(open));
        if (open && item.dataset.url) {
            const html = await getHtml(item.dataset.url);
            if (html !== null && item.classList.contains('mainNavItem--open')) {
                item.querySelector(':scope > .mainNavSub')?.remove();
                item.insertAdjacentHTML('beforeend', html);
            }
        }
    }

    // ---- context menus ----

    async function openContextNav(url, x, y) {
        closeContextNav();
        const html = await getHtml(url);
        if (html === null) {
            return;
        }
        contextNav = document.createElement('div');
        contextNav.className = 'contextNavHost';
        contextNav.innerHTML = html;
        document.body.append(contextNav);
        const box = contextNav.getBoundingClientRect();
        contextNav.style.left = Math.max(0, Math.min(x, innerWidth - box.width)) + 'px';
        contextNav.style.top = Math.max(0, Math.min(y, innerHeight - box.height)) + 'px';
    }

    function closeContextNav() {
        contextNav?.remove();
        contextNav = null;
    }

    /** A control of a menu (main nav or context nav): popup, external site or a post. */
    function activateMenuControl(control) {
        const url = control.dataset.href || control.getAttribute('href');
        if (control.dataset.computerRefresh === 'true') {
            post('/sources/computerrefresh');
        } else if (!url) {
            return false;
        } else if (control.dataset.openradiowebsite === 'true') {
            post(withQuery('/sources/radiowebsite', 'url', url));
        } else if (control.dataset.openinpopup === 'true') {
            openPopup(url, control.dataset.modal === 'true');
        } else {
            post(url);
        }
        closeContextNav();
        closeMainNav();
        return true;
    }

    // ---- sources: sublists and the computer tree ----

    /** Opens or closes a sublist; a computer folder loads its children on opening. */
    async function setSublist(item, open) {
        const list = item.querySelector(':scope > ul');
        if (list && open && isComputerItem(item) && !await loadComputerFolders(item, list)) {
            return;
        }
        item.classList.toggle('sublist--open', open);
        item.classList.toggle('sublist--closed', !open);
        for (const button of item.querySelectorAll(':scope > .sublist__caption, :scope > .computerFolder__row > [aria-expanded]')) {
            button.setAttribute('aria-expanded', String(open));
        }
        if (item.classList.contains('sublist--computer')) {
            devicesOpen = open;
        }
        if (item.classList.contains('sublist--playLists')) {
            send(withQuery('/playlist/toggle', 'open', String(open)));
        }
        if (list) {
            list.hidden = !open;
        }
    }

    function isComputerItem(item) {
        return item.classList.contains('sublist--computer') || item.classList.contains('sublist--computerFolder');
    }

    async function loadComputerFolders(item, list) {
        const html = await getHtml(withQuery('/sources/computerfolders', 'path', item.dataset.path || ''));
        if (html !== null) {
            setHtml(list, html);
        }
        return html !== null;
    }

    /** Reloads the Devices tree when drives come or go. */
    function reloadDevices() {
        const devices = document.querySelector('.sublist--computer.sublist--open');
        if (devices) {
            loadComputerFolders(devices, devices.querySelector(':scope > ul'));
        }
    }

    function isPathWithin(folder, path) {
        if (folder === path) {
            return true;
        }
        const separator = folder.includes('\\') ? '\\' : '/';
        return path.startsWith(folder.endsWith(separator) ? folder : folder + separator);
    }

    // ---- calendar dropdown ----

    async function openCalendar(input, query) {
        const selected = /^\d{4}-\d{2}-\d{2}$/.test(input.value) ? input.value : '';
        let url = '/calendar?selected=' + selected;
        if (query) {
            url += '&' + query;
        }
        const html = await getHtml(url);
        if (html === null) {
            return;
        }
        if (!calendar || calendar.input !== input) {
            closeCalendar();
            calendar = document.createElement('div');
            calendar.className = 'dateCalendarHost';
            calendar.input = input;
            document.body.append(calendar);
        }
        calendar.innerHTML = html;
        const box = input.getBoundingClientRect();
        calendar.style.left = Math.max(0, Math.min(box.left, innerWidth - calendar.offsetWidth)) + 'px';
        calendar.style.top = (box.bottom + calendar.offsetHeight > innerHeight ? Math.max(0, box.top - calendar.offsetHeight) : box.bottom) + 'px';
    }

    function closeCalendar() {
        calendar?.remove();
        calendar = null;
    }

    function pickDate(date) {
        const input = calendar.input;
        input.value = date;
        input.dispatchEvent(new Event('input', { bubbles: true }));
        input.dispatchEvent(new Event('change', { bubbles: true }));
        closeCalendar();
        input.focus();
    }

    function addDays(date, days) {
        const day = new Date(date + 'T00:00:00Z');
        day.setUTCDate(day.getUTCDate() + days);
        return day.toISOString().slice(0, 10);
    }

    function addMonths(date, months) {
        const day = new Date(date + 'T00:00:00Z');
        day.setUTCMonth(day.getUTCMonth() + months, Math.min(day.getUTCDate(), 28));
        return day.toISOString().slice(0, 10);
    }

    function calendarKey(event) {
        const active = calendar.querySelector('.dateCalendar__day--active')?.dataset.date;
        if (!active) {
            return false;
        }
        const moves = { ArrowLeft: -1, ArrowRight: 1, ArrowUp: -7, ArrowDown: 7 };
        if (event.key in moves) {
            openCalendar(calendar.input, 'active=' + addDays(active, moves[event.key]));
        } else if (event.key === 'PageUp' || event.key === 'PageDown') {
            openCalendar(calendar.input, 'active=' + addMonths(active, event.key === 'PageUp' ? -1 : 1));
        } else if (event.key === 'Enter') {
            pickDate(active);
        } else if (event.key === 'Escape' || event.key === 'Tab') {
            closeCalendar();
            return event.key === 'Escape';
        } else {
            return false;
        }
        return true;
    }

    // ---- player bar ----

    function formatSeconds(seconds) {
        seconds = Math.max(0, Math.floor(seconds));
        const hours = Math.floor(seconds / 3600);
        const minutes = Math.floor(seconds / 60) % 60;
        const rest = String(seconds % 60).padStart(2, '0');
        return hours > 0 || (lastStatus?.player?.lengthSeconds ?? 0) >= 3600
            ? hours + ':' + String(minutes).padStart(2, '0') + ':' + rest
            : minutes + ':' + rest;
    }

    async function playerButton(button) {
        const value = button.value;
        let url = '/player/' + value;
        if (toggleValues.includes(value)) {
            url = withQuery(url, 'value', String(!button.classList.contains('on')));
        }
        const answer = await post(url);
        if (value === 'pin' && answer?.ok) {
            const on = !button.classList.contains('on');
            button.classList.toggle('on', on);
            button.setAttribute('aria-pressed', String(on));
        }
    }

    /** Posts a star of the player's rating and marks the stars up to it. */
    async function rate(star) {
        const answer = await post(withQuery('/player/rating', 'value', star.value));
        const rating = star.closest('.playerTrack__rating');
        if (answer?.ok && rating) {
            rating.dataset.rating = star.value;
            for (const other of rating.querySelectorAll('button[value]')) {
                other.classList.toggle('rating__star--on', Number(other.value) <= Number(star.value));
            }
        }
    }

    // ---- library settings popup ----

    async function browseFolder(button) {
        const card = button.closest('.librarySettingsForm__folder');
        const input = card?.querySelector('input[name$=".AbsoluteFolderPath"]');
        try {
            const answer = await send('/library/browsefolder', 'POST');
            if (answer.ok && answer.json?.path && input) {
                input.value = answer.json.path;
                input.dispatchEvent(new Event('change', { bubbles: true }));
            } else if (!answer.ok) {
                showError(answer.json?.message || answer.status + ' /library/browsefolder');
            }
        } catch (error) {
            showError(error.message);
        }
    }

    /** Removes a folder card and renumbers the others, as list binding needs indexes from 0. */
    function removeFolder(button) {
        const card = button.closest('.librarySettingsForm__folder');
        const container = card?.parentElement;
        if (!card) {
            return;
        }
        const form = card.closest('form') || container;
        card.remove();
        const cards = [...form.querySelectorAll('.librarySettingsForm__folder')];
        cards.forEach((other, index) => {
            for (const field of other.querySelectorAll('[name^="Folders["]')) {
                field.name = field.name.replace(/^Folders\[\d+\]/, 'Folders[' + index + ']');
            }
        });
        if (cards.length === 1) {
            cards[0].querySelector('.button--removeFolder')?.setAttribute('hidden', '');
        }
    }

    // ---- row reorder ----

    function dropTarget(event) {
        const row = event.target.closest?.('tbody[data-reorder-url] > tr[data-index]');
        return row && dragRows && row.parentElement === dragRows.body ? row : null;
    }

    function clearDropMarks() {
        for (const row of document.querySelectorAll('.dropBefore, .dropAfter')) {
            row.classList.remove('dropBefore', 'dropAfter');
        }
    }

    // ---- events ----

    document.addEventListener('click', event => {
        const target = event.target;
        if (!(target instanceof Element)) {
            return;
        }
        if (contextNav && !contextNav.contains(target)) {
            closeContextNav();
        }
        if (calendar && !calendar.contains(target) && target !== calendar.input && !target.closest('.dateField')) {
            closeCalendar();
        }
        if (!target.closest('.mainNavItem')) {
            closeMainNav();
        }
        const popup = topPopup();
        if (popup && !popup.classList.contains('popup--modal') && !target.closest('.popups, .contextNavHost, .dateCalendarHost, .lock, .messages')
            && document.contains(target)) {
            closePopup(popup);
            event.preventDefault();
            return;
        }

        // The calendar dropdown.
        if (calendar && calendar.contains(target)) {
            const nav = target.closest('.dateCalendar__nav[data-month]');
            const day = target.closest('.dateCalendar__day[data-date], .dateCalendar__today[data-date]');
            if (nav) {
                openCalendar(calendar.input, 'month=' + nav.dataset.month);
            } else if (day) {
                pickDate(day.dataset.date);
            }
            return;
        }
        const dateField = target.closest('.dateField');
        if (dateField) {
            const input = dateField.matches('input') ? dateField : dateField.querySelector('input');
            if (calendar && calendar.input === input) {
                if (target !== input) {
                    closeCalendar();
                }
            } else if (input) {
                openCalendar(input);
                input.focus();
            }
            return;
        }

        // Menus.
        const menuControl = target.closest('.contextNavItem__control, .mainNavSubItem:not(.mainNavSubItem--toggler) > .mainNavSubItem__control');
        if (menuControl) {
            if (activateMenuControl(menuControl)) {
                event.preventDefault();
            }
            return;
        }
        const toggler = target.closest('.mainNavSubItem--toggler > .mainNavSubItem__control');
        if (toggler) {
            toggler.parentElement.classList.toggle('mainNavSubItem--open');
            return;
        }
        const mainNavCaption = target.closest('.mainNavItem__caption');
        if (mainNavCaption) {
            toggleMainNavItem(mainNavCaption.closest('.mainNavItem'));
            return;
        }

        // Popup buttons.
        if (target.closest('.popup .button--cancel')) {
            closePopup(target.closest('.popup'));
            return;
        }
        const browse = target.closest('.button--browseFolder');
        if (browse) {
            browseFolder(browse);
            return;
        }
        const insert = target.closest('.pathPatternHelp__insert[data-input]');
        if (insert) {
            const input = document.getElementById(insert.dataset.input);
            if (input) {
                input.setRangeText(insert.dataset.insert, input.selectionStart ?? input.value.length, input.selectionEnd ?? input.value.length, 'end');
                input.focus();
            }
            return;
        }
        const remove = target.closest('.button--removeFolder');
        if (remove) {
            removeFolder(remove);
            return;
        }
        const tab = target.closest('.tabs__tab[data-tab]');
        if (tab) {
            const tabs = tab.closest('.tabs');
            for (const other of tabs.querySelectorAll('.tabs__tab[data-tab]')) {
                other.setAttribute('aria-selected', String(other === tab));
            }
            for (const panel of tabs.querySelectorAll('.tabs__panel[data-tab]')) {
                panel.hidden = panel.dataset.tab !== tab.dataset.tab;
            }
            return;
        }

        // Sources: sublists and the computer tree.
        const sublistButton = target.closest('.sublist__caption, .sublist__toggle, .sublist--computerFolder .computerFolder__caption');
        if (sublistButton) {
            const item = sublistButton.closest('.sublist');
            setSublist(item, !item.classList.contains('sublist--open'));
            return;
        }
        const eject = target.closest('.computerFolder__eject[data-path]');
        if (eject) {
            post(withQuery('/sources/computereject', 'path', eject.dataset.path));
            return;
        }

        // Buttons and links that post and apply the status.
        const poster = target.closest('[data-post]');
        if (poster && !poster.closest('.contextNav, .mainNavSub')) {
            event.preventDefault();
            post(poster.dataset.post === 'true' ? poster.getAttribute('href') : poster.dataset.post);
            return;
        }

        // Track rows: click selects, ctrl adds, shift takes the range.
        const row = target.closest('tbody[data-play-url] > tr[data-trackid]');
        if (row && !target.closest('a, button, input')) {
            selectRow(row, event.ctrlKey || event.metaKey, event.shiftKey);
            return;
        }

        // The player bar.
        const player = target.closest('[data-area="Player"]');
        if (player) {
            const external = target.closest('a.radioExternal[href]');
            const ratingButton = target.closest('.playerTrack__rating button[value]');
            const button = target.closest('button[value]');
            if (external) {
                event.preventDefault();
                post(withQuery('/sources/radiowebsite', 'url', external.getAttribute('href')));
            } else if (ratingButton) {
                rate(ratingButton);
            } else if (button && !button.disabled) {
                playerButton(button);
            }
            return;
        }

        // Links: into Content, a popup, or another window.
        const link = target.closest('a[href], [data-href]');
        if (link && !event.ctrlKey && !event.metaKey && !event.shiftKey && link.closest('[data-area="Sources"], [data-area="Content"], .popups')) {
            const url = link.dataset.href || link.getAttribute('href');
            if (!url || url.startsWith('#')) {
                return;
            }
            event.preventDefault();
            const absolute = new URL(url, location.href);
            if (absolute.origin !== location.origin) {
                window.open(absolute.href, '_blank', 'noopener');
            } else if (link.dataset.openinpopup === 'true') {
                openPopup(url, link.dataset.modal === 'true');
            } else {
                closePopup(link.closest('.popup'));
                loadContent(url, link);
            }
        }
    });

    document.addEventListener('contextmenu', event => {
        const target = event.target;
        if (!(target instanceof Element)) {
            return;
        }
        const holder = target.closest('[data-contextnav]');
        const folder = target.closest('.sublist--computerFolder[data-path]');
        const playList = target.closest('a[data-playlistid]');
        const row = target.closest('tbody[data-contextnav] > tr[data-trackid]');
        let url = holder?.dataset.contextnav;
        if (row) {
            if (!row.classList.contains('selected')) {
                selectRow(row, false, false);
            }
            url = rowsQuery(url, row.parentElement) + '&viewIndex=' + row.dataset.index;
        } else if (playList) {
            url = withQuery('/playlist/contextnav', 'id', playList.dataset.playlistid);
        }
        if (!url && folder) {
            url = withQuery('/sources/computercontextnav', 'path', folder.dataset.path);
        }
        if (!url && target.closest('[data-area="Player"]')) {
            url = '/player/contextnav';
        }
        if (url) {
            event.preventDefault();
            openContextNav(url, event.clientX, event.clientY);
        }
    });

    document.addEventListener('submit', event => {
        const form = event.target;
        if (form.matches('form[data-status-form]')) {
            event.preventDefault();
            post(form.getAttribute('action'), new FormData(form));
            return;
        }
        if (form.matches('form[data-popup-id]') || form.closest('.popup')) {
            event.preventDefault();
            submitPopupForm(form, event.submitter);
        }
    });

    document.addEventListener('dblclick', event => {
        const row = event.target.closest?.('tbody[data-play-url] > tr[data-trackid]');
        if (row && !event.target.closest('a, button, input')) {
            post(row.parentElement.dataset.playUrl + '?id=' + row.dataset.trackid + '&index=' + row.dataset.index);
        }
    });

    // A select that reshapes its form posts it with its button value.
    document.addEventListener('change', event => {
        const select = event.target.closest?.('select[data-submit-button]');
        if (select && select.form) {
            const button = document.createElement('button');
            button.type = 'submit';
            button.name = 'Button';
            button.value = select.dataset.submitButton;
            button.hidden = true;
            select.form.append(button);
            select.form.requestSubmit(button);
            button.remove();
        }
    });

    document.addEventListener('keydown', event => {
        if (calendar && event.target === calendar.input && calendarKey(event)) {
            event.preventDefault();
            return;
        }
        if (!calendar && event.key === 'ArrowDown' && event.altKey && event.target.closest?.('.dateField')) {
            const input = event.target.matches('input') ? event.target : event.target.closest('.dateField').querySelector('input');
            openCalendar(input);
            event.preventDefault();
            return;
        }
        // Ctrl+A selects the shown table's tracks; in a paged one, those on the other pages too.
        const table = areaElement(Area.Content)?.querySelector('tbody[data-contextnav]');
        if ((event.ctrlKey || event.metaKey) && event.key.toLowerCase() === 'a' && table && !event.target.closest?.('input, textarea, select, .popups')) {
            table.querySelectorAll(':scope > tr[data-trackid]').forEach(row => row.classList.add('selected'));
            table.classList.toggle('allSelected', table === areaElement(Area.TrackRows));
            event.preventDefault();
            return;
        }
        if (event.key !== 'Escape') {
            return;
        }
        const popup = topPopup();
        if (contextNav) {
            closeContextNav();
        } else if (calendar) {
            closeCalendar();
        } else if (popup && !popup.classList.contains('popup--modal')) {
            closePopup(popup);
        } else if (document.querySelector('.mainNavItem--open')) {
            closeMainNav();
        } else {
            return;
        }
        event.preventDefault();
    });

    // Sliders show while dragging and post when let go.
    document.addEventListener('input', event => {
        const slider = event.target;
        if (slider.id === 'player-position' || slider.id === 'player-volume') {
            slider.style.setProperty('--value', slider.value + '%');
            if (slider.id === 'player-position' && lastStatus?.player) {
                setText(areaElement(Area.Player), '.playerTrack__positionSeconds',
                    formatSeconds(lastStatus.player.lengthSeconds * slider.value / 100));
            }
        }
    });

    document.addEventListener('change', event => {
        const input = event.target;
        if (input.id === 'player-position') {
            post(withQuery('/player/position', 'value', input.value));
        } else if (input.id === 'player-volume') {
            post(withQuery('/player/volume', 'value', input.value));
        } else if (input.matches('.playerTrack__rating input')) {
            post(withQuery('/player/rating', 'value', input.value));
        }
    });

    document.addEventListener('dragstart', event => {
        const row = event.target.closest?.('tbody[data-reorder-url] > tr[data-index]');
        if (!row) {
            return;
        }
        const body = row.parentElement;
        const selected = [...body.querySelectorAll(':scope > tr[data-index].selected, :scope > tr[data-index][aria-selected="true"]')];
        const rows = selected.includes(row) ? selected : [row];
        dragRows = { body, indexes: rows.map(selectedRow => selectedRow.dataset.index) };
        event.dataTransfer.effectAllowed = 'move';
        event.dataTransfer.setData('text/plain', dragRows.indexes.join(','));
    });

    document.addEventListener('dragover', event => {
        const row = dropTarget(event);
        if (!row) {
            return;
        }
        event.preventDefault();
        const box = row.getBoundingClientRect();
        const after = event.clientY > box.top + box.height / 2;
        clearDropMarks();
        row.classList.add(after ? 'dropAfter' : 'dropBefore');
    });

    document.addEventListener('drop', async event => {
        const row = dropTarget(event);
        if (!row) {
            return;
        }
        event.preventDefault();
        const after = row.classList.contains('dropAfter');
        clearDropMarks();
        const next = after ? row.nextElementSibling : row;
        const insertBefore = next?.dataset.index ?? String(Number(row.dataset.index) + 1);
        const data = new FormData();
        data.append('Indexes', dragRows.indexes.join(','));
        data.append('InsertBefore', insertBefore);
        const body = dragRows.body;
        dragRows = null;
        try {
            const answer = await send(body.dataset.reorderUrl, 'POST', data);
            if (!answer.ok) {
                showError(answer.json?.message || answer.status + ' ' + body.dataset.reorderUrl);
            } else if (answer.json) {
                applyStatus(answer.json);
            } else if (answer.html) {
                setHtml(body, answer.html);
            }
        } catch (error) {
            showError(error.message);
        }
    });

    document.addEventListener('dragend', () => {
        clearDropMarks();
        dragRows = null;
    });

    addEventListener('resize', closeContextNav);

    // ---- track rows ----

    /** Selects a row: alone, added to the others (toggle), or with the range from the last one. */
    function selectRow(row, add, range) {
        const body = row.parentElement;
        body.classList.remove('allSelected');
        const rows = [...body.querySelectorAll(':scope > tr[data-trackid]')];
        const anchor = body.querySelector(':scope > tr.selectAnchor');
        if (range && anchor) {
            const [from, to] = [rows.indexOf(anchor), rows.indexOf(row)].sort((first, second) => first - second);
            rows.forEach((other, index) => other.classList.toggle('selected', index >= from && index <= to));
            return;
        }
        if (!add) {
            rows.forEach(other => other.classList.remove('selected'));
        }
        row.classList.toggle('selected', add ? !row.classList.contains('selected') : true);
        rows.forEach(other => other.classList.toggle('selectAnchor', other === row));
    }

    /** A URL with the selected rows: their ids as hex one after another, and their indexes. */
    function rowsQuery(url, body) {
        const selected = [...body.querySelectorAll(':scope > tr.selected[data-trackid]')];
        return url + (url.includes('?') ? '&' : '?') + 'ids=' + selected.map(row => row.dataset.trackid).join('')
            + '&indexes=' + selected.map(row => row.dataset.index).join(',') + (body.classList.contains('allSelected') ? '&all=true' : '');
    }

    // ---- what the views call ----

    const localSound = {
        Area,
        refreshArea,
        loadContent,
        applyStatus,
        openPopup,
        closePopup,
        openPopupById,
        openNotice,
        sources: {
            /** Opens the Devices tree down to the folder shown in Content (or as it was before a refresh). */
            async revealComputerFolder() {
                const devices = document.querySelector('.sublist--computer');
                const path = devices?.dataset.currentPath;
                if (!devices || (!path && !devicesOpen)) {
                    return;
                }
                await setSublist(devices, true);
                let item = devices;
                while (path) {
                    const children = [...item.querySelectorAll(':scope > ul > li[data-path]')];
                    const exact = children.find(child => child.dataset.path === path);
                    if (exact) {
                        exact.scrollIntoView({ block: 'nearest' });
                        return;
                    }
                    const parent = children
                        .filter(child => child.dataset.path && isPathWithin(child.dataset.path, path))
                        .sort((first, second) => second.dataset.path.length - first.dataset.path.length)[0];
                    if (!parent) {
                        return;
                    }
                    await setSublist(parent, true);
                    item = parent;
                }
            }
        },
        settings: {
            /** Marks the settings form as a popup form; the page posts it with its Button value. */
            bindForm(selector, popupId) {
                const form = document.querySelector(selector);
                if (form) {
                    form.dataset.popupId = popupId;
                    form.closest('.popup')?.setAttribute('data-popup-id', popupId);
                }
            }
        },
        reorganize: {
            /** Marks the reorganize form as a popup form; choosing folders refreshes the preview. */
            bindDialog(selector, popupId) {
                const form = document.querySelector(selector);
                if (!form) {
                    return;
                }
                form.dataset.popupId = popupId;
                form.closest('.popup')?.setAttribute('data-popup-id', popupId);
                form.addEventListener('change', event => {
                    if (event.target.matches('input[type=checkbox]')) {
                        form.requestSubmit(form.querySelector('button[name=Button][value=preview]'));
                    }
                });
            }
        }
    };

    window.lorsaLio = window.lorsaLio || {};
    window.lorsaLio.localSound = localSound;

    /** Loads the areas the page left empty, then listens to the status. */
    function start() {
        prepare(document);
        for (const element of document.querySelectorAll('[data-area][data-url]')) {
            const area = Area[element.dataset.area];
            if (area > Area.Body && element.dataset.url && !element.innerHTML.trim()) {
                refreshArea(area);
            }
        }
        pollStatus();
        // Back from hidden (or a sleep), the page asks for what it may have missed.
        document.addEventListener('visibilitychange', () => {
            if (document.visibilityState === 'visible') {
                post('/status/wake');
            }
        });
    }

    if (document.readyState === 'loading') {
        document.addEventListener('DOMContentLoaded', start);
    } else {
        start();
    }
})();
