/*
 * Maps a finished job onto five display strings for the result dialog. Each string is picked by a
 * switch on the outcome, the counts come from the job summary or the retry plan, and the output
 * line comes from the given path.
 */
using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;

namespace Zalvilix.Gui.ViewModels;

/// <summary>
/// Read-only texts for the result dialog, fixed at construction from the job outcome. Any outcome
/// that isn't Succeeded, PartiallySucceeded or Cancelled is shown as a failure.
/// </summary>
public sealed class ResultDialogViewModel : ObservableObject
{
    public ResultDialogViewModel(JobResult result, string outputPath)
    {
        Result = result;
        OutputPath = outputPath;
        Title = result.Outcome switch
        {
            JobOutcome.Succeeded => "処理が完了しました",
            JobOutcome.PartiallySucceeded => "処理は完了しましたが、一部失敗があります",
            JobOutcome.Cancelled => "処理をキャンセルしました",
            _ => "処理を完了できませんでした"
        };
        OutcomeLabel = result.Outcome switch
        {
            JobOutcome.Succeeded => "成功",
            JobOutcome.PartiallySucceeded => "一部失敗",
            JobOutcome.Cancelled => "キャンセル",
            _ => "失敗"
        };
        Summary = result.Outcome switch
        {
            JobOutcome.Succeeded => "すべての対象を正常に処理しました。",
            JobOutcome.PartiallySucceeded => "一部の対象は処理できませんでした。詳細はログをご確認ください。",
            JobOutcome.Cancelled => "完了済みの結果は保持されています。必要に応じて未処理分を再実行してください。",
            _ => "処理に失敗しました。詳細はログをご確認ください。"
        };
        // Which counts appear depends on the outcome. With PartiallySucceeded and 7 succeeded, 2
        // failed and 1 skipped, the line shows 7, 2 and 1 in that order. A cancelled run counts
        // unprocessed paths from the retry plan, with a null list giving 0. A failure shows the
        // message of the first item whose error code is not None, or a fallback text if there is
        // no such item.
        CountSummary = result.Outcome switch
        {
            JobOutcome.Succeeded => $"対象件数 {result.Summary.TotalItems} 件 / 成功 {result.Summary.SucceededItems} 件",
            JobOutcome.PartiallySucceeded => $"成功 {result.Summary.SucceededItems} 件 / 失敗 {result.Summary.FailedItems} 件 / スキップ {result.Summary.SkippedItems} 件",
            JobOutcome.Cancelled => $"完了 {result.Summary.SucceededItems} 件 / 未処理 {(result.RetryPlan.UnprocessedPaths?.Count ?? 0)} 件",
            _ => "主な原因: " + (result.Items.FirstOrDefault(item => item.ErrorCode != ZalvilixErrorCode.None)?.Message ?? "ログに詳細を記録しました。")
        };
        // A blank or whitespace-only path gives a fallback message instead of an empty output
        // line.
        OutputSummary = string.IsNullOrWhiteSpace(outputPath) ? "出力先が特定できませんでした。" : "出力先: " + outputPath;
    }

    public JobResult Result { get; }
    public string OutputPath { get; }
    public string Title { get; }
    public string OutcomeLabel { get; }
    public string Summary { get; }
    public string CountSummary { get; }
    public string OutputSummary { get; }
}
