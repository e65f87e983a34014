// Shows the reconnect dialog while the circuit reconnects, and wires its retry and resume buttons.
const dialog = document.getElementById("components-reconnect-modal");
const estats = {
    show: "components-reconnect-first-attempt-visible",
    retrying: "components-reconnect-repeated-attempt-visible",
    failed: "components-reconnect-failed-visible",
    rejected: "components-reconnect-failed-visible",
    paused: "components-pause-visible",
    "resume-failed": "components-resume-failed-visible",
};

function mostrar(classe) {
    for (const element of dialog.querySelectorAll("p, button")) {
        element.hidden = !element.classList.contains(classe);
    }
}

dialog.addEventListener("components-reconnect-state-changed", (event) => {
    const estat = event.detail.state;
    if (estat === "hide") {
        dialog.close();
        return;
    }
    if (estat === "rejected") {
        location.reload();
        return;
    }
    mostrar(estats[estat]);
    if (!dialog.open) {
        dialog.showModal();
    }
});

document.getElementById("components-reconnect-button").addEventListener("click", async () => {
    mostrar(estats.retrying);
    try {
        if (!await Blazor.reconnect()) {
            location.reload();
        }
    } catch {
        mostrar(estats.failed);
    }
});

document.getElementById("components-resume-button").addEventListener("click", async () => {
    try {
        if (!await Blazor.resumeCircuit()) {
            mostrar(estats["resume-failed"]);
        }
    } catch {
        mostrar(estats["resume-failed"]);
    }
});
